/*
 * Places the bound criterion's UI prefab instance under a parent transform. It replaces that
 * instance whenever a different criterion is bound and clears it when the binding is empty.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

public class LevelFinishCriteriaUiTargetCreator : InitializationBehaviour
{
    private Transform InstantiationParent => _instantiationParent == null ?this.transform : _instantiationParent; 
    [SerializeField] private Transform _instantiationParent;
    
    private GameObject instance;

    [Injected] private IBinding<ILevelFinishCriteria> levelFinishCriteriaBinding;
    
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), 
            GetService(out levelFinishCriteriaBinding));
        
        // Subscribes only after the binding service has been resolved, and unsubscribes in
        // OnDestroyEx.
        levelFinishCriteriaBinding.DataChanged += LevelFinishCriteriaBinding_DataChanged;
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        levelFinishCriteriaBinding.DataChanged -= LevelFinishCriteriaBinding_DataChanged;
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        // Builds only when there is no instance. A destroyed Unity object also compares equal to
        // null here.
        if (instance == null)
        {
            UpdateInstance();
        }
    }

    private void LevelFinishCriteriaBinding_DataChanged(ILevelFinishCriteria before, ILevelFinishCriteria after)
    {
        // Rebinding the same criterion object does nothing, which avoids a needless teardown.
        if (ReferenceEquals(before, after)) return;
        UpdateInstance();
    }
    
    private void UpdateInstance()
    {
        // Children are cleared even when nothing is bound, so an empty binding leaves an empty
        // parent.
        InstantiationParent.DestroyChildren();

        if (!levelFinishCriteriaBinding.IsBound) return;
        
        instance = CreateNewInstance();
    }

    private GameObject CreateNewInstance()
    {
        using (Initializer.Lock())
        {
            // The criterion supplies its own UI instance, which is reparented rather than
            // instantiated here.
            var uiInstance = levelFinishCriteriaBinding.Data.UiPrefabInstance;
            uiInstance.transform.SetParentKeepScale(InstantiationParent);
            
            return uiInstance;
        }
    }
}
