/*
 * Rebuilds a list of prefab instances, one per element of an injected enumerable binding, whenever
 * that service changes. A change in the same frame the component was enabled rebuilds at once. Any
 * later change only sets a dirty flag that Update consumes, so several changes within one frame
 * cause a single rebuild.
 */
using ZALVETIA.Essentials;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class AListBindingListCreator<T> : AListCreator<T>
{
    [Injected]
    protected IBinding<IEnumerable<T>> bindingSource;

    [SerializeField] string bindingSourceName;

    public override int InstanceCount => bindingSource.IsBound ? bindingSource.Data.Count() : 0;

    bool dirty;
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), this.GetService(out bindingSource, bindingSourceName));
    }
    int enabledFrame = -1;
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        enabledFrame = Time.frameCount;
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        if (Time.frameCount == enabledFrame)
            ReCreatePrefabs();
        else dirty = true;
    }
    void Update()
    {
        if (!dirty)
            return;
        dirty = false;
        ReCreatePrefabs();
    }

    protected virtual void ReCreatePrefabs()
    {
        // Children are cleared before the bound check, so an unbound source leaves the parent
        // empty, matching an InstanceCount of zero.
        InstantiateParent.DestroyChildrenImmediate();

        if (!bindingSource.IsBound)
            return;
        using (Initializer.Lock())
        {
            foreach (var element in bindingSource.Data)
            {
                CreateInstance(element);
            }
        }
    }
}
