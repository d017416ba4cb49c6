/*
 * Builds one UI entry per registered level-finish criterion under a parent transform. It rebuilds
 * the list whenever the handler reports that the registrations changed. Change events only set a
 * dirty flag, and LateUpdate turns them into at most one rebuild per frame.
 */
using System.Collections;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

public class LevelFinishCriteriaUIListCreator : InitializationBehaviour
{
    /// <summary>
    /// Falls back to this object's own transform when no parent is assigned.
    /// </summary>
    private Transform InstantiationParent => _instantiationParent == null ? transform : _instantiationParent;
    [SerializeField] private GameObject objectivePrefab;
    [SerializeField] private Transform _instantiationParent;
    [Injected] private LevelFinishHandler finishHandler;
    [SerializeField] private string finishHandlerName;
    
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), 
            GetService(out finishHandler, finishHandlerName));
    }
    
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // The handler is resolved in AwakeEx, so subscribing here depends on that step having
        // finished.
        finishHandler.CriteriaRegistrationsChanged += FinishHandler_CriteriaRegistrationsChanged;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        finishHandler.CriteriaRegistrationsChanged -= FinishHandler_CriteriaRegistrationsChanged;
    }

    /// <summary>
    /// Only marks the list dirty, so several registrations in one frame trigger a single rebuild.
    /// </summary>
    private void FinishHandler_CriteriaRegistrationsChanged() => dirty = true;

    private bool dirty;
    
    void LateUpdate()
    {
        if (!dirty) return;
        dirty = false;
        Recreate();
    }
    
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        // A service change rebuilds right away and then clears the flag, so any pending dirty
        // state does not cause a second rebuild in the same frame.
        Recreate();
        dirty = false;
    }

    private void Recreate()
    {
        // Old entries are destroyed before new ones are created, so the list never holds
        // duplicates.
        InstantiationParent.DestroyChildren();
        using (Initializer.Lock())
        {
            // Sorted by Context first, then by name, so build-mode and simulate-mode criteria form
            // separate groups that are alphabetical within each.
            foreach (var finishCriteria in finishHandler.FinishCriterias.OrderBy(x => (x as ALevelFinishCriteria).Context).ThenBy(x => (x as ALevelFinishCriteria).name))
            {
                var clone = GameObjectHelper.Instantiate(objectivePrefab, InstantiationParent);
                // The prefab must carry a RootBinding<ILevelFinishCriteria>; each clone is then
                // bound to its own criterion.
                var bindingOnClone = clone.GetComponent<RootBinding<ILevelFinishCriteria>>();
                bindingOnClone.SetImmediate(finishCriteria);
            }
        }
    }
}
