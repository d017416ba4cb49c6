/*
 * Abstract base for areas that track the rigidbodies inside them as a list of IntersectingBody
 * records. Entries are not removed when a body leaves; they are flagged exited, and the queries
 * skip flagged entries. Derived classes must implement both events and may override the empty
 * Entered and Exited hooks. Disabling flags every entry as exited, and a cheat GUI section lists
 * every entry.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GameSDK;
using System;
using System.Collections.Generic;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

public abstract class ARigidbodyIntersectionArea : InitializationBehaviour
{
    protected const int accidentalHopProtectionSteps = 6;

    public abstract event Action IntersectionsChanged;
    public abstract event Action<Rigidbody> RbEntered;
    /// <summary>
    /// Entries are structs, so changing one means writing the modified copy back by index.
    /// </summary>
    public List<IntersectingBody> IntersectingBodies { get; } = new List<IntersectingBody>();
    [SerializeField]
    protected LayerMask allowedLayerMask;

    protected virtual void Entered(IntersectingBody intersectingEntity) { }
    protected virtual void Exited(IntersectingBody intersectingEntity) { }

    public bool EntityStillIntersecting(Rigidbody rb) 
    {
        for (int i = 0; i < IntersectingBodies.Count; i++)
        {
            var body = IntersectingBodies[i];
            // A body listed more than once counts if any of its entries is not flagged exited.
            if (!body.exited && body.rb == rb) return true;
        }
        return false;
    }

    public bool AnyEntityIntersecting 
    {
        get
        {
            for (int i = 0; i < IntersectingBodies.Count; i++)
            {
                var body = IntersectingBodies[i];
                // An empty list, or one where every entry is exited, returns false.
                if (!body.exited) return true;
            }
            return false;
        }
    }
    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        for (int i = 0; i < IntersectingBodies.Count; i++)
        {
            var body = IntersectingBodies[i];
            body.exited = true;
            // body is a copy of the struct, so without this write the exited flag would be lost.
            IntersectingBodies[i] = body;
        }
    }

    [CheatGuiCustomContent]
    Cursor DrawIntersectingBodies(Cursor cursor, bool isRenderPass)
    {
        // Space is allocated on every call, so the cursor advances the same whether or not labels
        // are drawn.
        var guiRect = cursor.Allocate(CheatGui.lineHeight);
        if (isRenderPass)
        {
            GUI.Label(guiRect, "-----" + name + ":");
        }

        // Exited entries are listed too.
        for (int i = 0; i < IntersectingBodies.Count; i++)
        {
            var body = IntersectingBodies[i];
            guiRect = cursor.Allocate(CheatGui.lineHeight);
            if (isRenderPass)
            {
                guiRect.width /= 2;
                GUI.Label(guiRect, body.rb.name ?? "");
                guiRect.x += guiRect.width;
                // Steps are converted to seconds; for example, with Time 10, enteredStep 400 and
                // DeltaTime 0.02, this shows 10 - 8 = 2.
                GUI.Label(guiRect, string.Format("Time: {0}", ConsistentServicesStepper.Time - body.enteredStep * ConsistentServicesStepper.DeltaTime));
            }
        }

        return cursor;
    }

    public struct IntersectingBody
    {
        public Rigidbody rb;
        public bool exited;
        public int lastStayStep;
        public int enteredStep;
    }
}
