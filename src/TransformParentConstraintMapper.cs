/*
 * Attaches each configured ParentConstraint to the registered transform at its seat index, such as
 * one seat per registered target. Registry change events only set a dirty flag, and LateUpdate
 * applies them once per frame. Enabling the component fills in the constraint sources, and
 * disabling it clears every one of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Serialization;

public class TransformParentConstraintMapper : InitializationBehaviour
{
    [Serializable]
    public class ConstraintsMapping
    {
        public ParentConstraint ParentConstraint => _parentConstraint;
        public int SeatIdx => _seatIdx;

        [SerializeField] private ParentConstraint _parentConstraint;
        [SerializeField] private int _seatIdx;
    }
    
    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old field name toParent2.
    /// </summary>
    [SerializeField, FormerlySerializedAs("toParent2")] private List<ConstraintsMapping> parentMapping;

    [Injected] private RegistryComponent<Transform> targetsRegistry;
    [SerializeField] private string targetsRegistryName;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), GetService(out targetsRegistry, targetsRegistryName));
    }
    
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // The registry comes from AwakeEx, and parenting is applied immediately on enable so it is
        // correct before the next LateUpdate.
        targetsRegistry.ElementsChanged += TargetsRegistry_ElementsChanged;
        active = true;
        UpdateParenting();
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        targetsRegistry.ElementsChanged -= TargetsRegistry_ElementsChanged;
        active = false;
        UpdateParenting();
    }

    private void TargetsRegistry_ElementsChanged()
    {
        // Only marks the mapping dirty, so several registry changes in one frame lead to one
        // update.
        dirty = true;
    }
    
    private void LateUpdate()
    {
        if (!dirty) return;
        dirty = false;

        UpdateParenting();
    }

    private bool dirty;
    private bool active;
    
    private void UpdateParenting()
    {
        // Skipped during application quit, so constraints are not touched while objects are being
        // torn down.
        if (AppStateHandler.ApplicationQuitting) return;
        
        if (!active)
        {
            // On disable, the first source of every non-null constraint is reset to default.
            parentMapping.Where(x => x != null && x.ParentConstraint != null).ForEach(x => x.ParentConstraint.SetSource(0, default));
            return;
        }
        
        foreach (var mapping in parentMapping)
        {
            // A seat with no registered transform is cleared. For example, with 2 elements
            // registered, SeatIdx 2 gets the default source.
            if (mapping.SeatIdx >= targetsRegistry.Elements.Count)
            {
                mapping.ParentConstraint.SetSource(0, default);
                continue;
            }
            
            // Only source slot 0 is used, at full weight, and the target is taken by position in
            // the registry's element order.
            mapping.ParentConstraint.SetSource(0, new ConstraintSource { weight = 1, sourceTransform = targetsRegistry.Elements.ElementAt(mapping.SeatIdx) });
        }
    }
}
