using System;
using UnityEngine;

/// <summary>
/// Intersection area fed by the trigger messages of the physics steps, counted in FixedUpdate. A
/// body counts as exited only after it has not been reported staying for
/// accidentalHopProtectionSteps steps, so a short hop out of the area does not end the
/// intersection.
/// </summary>
public class FixedRigidbodyIntersectionArea : ARigidbodyIntersectionArea
{
    public override event Action IntersectionsChanged;
    public override event Action<Rigidbody> RbEntered;

    private int fixedStep;

    protected virtual void OnTriggerEnter(Collider other) => Stay(other);

    protected virtual void OnTriggerStay(Collider other) => Stay(other);

    private void Stay(Collider other)
    {
        Rigidbody rb = other.attachedRigidbody;
        if (rb == null || (allowedLayerMask.value & (1 << other.gameObject.layer)) == 0)
            return;

        int step = fixedStep;
        int index = IntersectingBodies.FindIndex(x => x.rb == rb);
        if (index >= 0 && !IntersectingBodies[index].exited)
        {
            var body = IntersectingBodies[index];
            body.lastStayStep = step;
            IntersectingBodies[index] = body;
            return;
        }

        var entered = new IntersectingBody { rb = rb, enteredStep = step, lastStayStep = step };
        if (index >= 0)
            IntersectingBodies[index] = entered;
        else
            IntersectingBodies.Add(entered);

        Entered(entered);
        RbEntered?.Invoke(rb);
        IntersectionsChanged?.Invoke();
        SetChanged();
    }

    protected virtual void FixedUpdate()
    {
        int step = ++fixedStep;
        bool changed = false;
        for (int i = 0; i < IntersectingBodies.Count; i++)
        {
            var body = IntersectingBodies[i];
            if (body.exited || (body.rb != null && step - body.lastStayStep <= accidentalHopProtectionSteps))
                continue;

            body.exited = true;
            IntersectingBodies[i] = body;
            Exited(body);
            changed = true;
        }

        if (changed)
        {
            IntersectionsChanged?.Invoke();
            SetChanged();
        }
    }
}
