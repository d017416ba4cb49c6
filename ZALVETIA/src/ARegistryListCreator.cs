/*
 * Mirrors Registry<T>.Elements as prefab instances. While enabled it listens for registry
 * additions and removals, and on each one it destroys all children of InstantiateParent and
 * recreates one instance per current element.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public abstract class ARegistryListCreator<T> : AListCreator<T>
{
    public override int InstanceCount => Registry<T>.Elements.Count;
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        Registry<T>.ElementAdded += Registry_ElementAdded;
        Registry<T>.ElementRemoved += Registry_ElementRemoved;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        Registry<T>.ElementAdded -= Registry_ElementAdded;
        Registry<T>.ElementRemoved -= Registry_ElementRemoved;
    }

    protected virtual void Registry_ElementAdded(T obj)
    {
        ReCreatePrefabs();
    }

    protected virtual void Registry_ElementRemoved(T obj)
    {
        ReCreatePrefabs();
    }

    protected virtual void ReCreatePrefabs()
    {
        // Skips the rebuild while the application quits, so removals during shutdown do not
        // instantiate new objects.
        if (AppStateHandler.ApplicationQuitting)
            return;
        InstantiateParent.DestroyChildrenImmediate();
        using (Initializer.Lock())
        {
            foreach (var element in Registry<T>.Elements)
            {
                CreateInstance(element);
            }
        }
    }
}
