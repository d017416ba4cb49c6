/*
 * Publishes a time-based finish criterion's Progress as a float binding, refreshed every
 * LateUpdate.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class ILevelFinishCriteria_ToLevelFinishCriteriaTimeProgressBinding : BindingToBinding<ILevelFinishCriteria, float>
{
    protected override float GetData()
    {
        var s = Source.Data as FinishCriteria_Time;
        return s.Progress;
    }

    private void LateUpdate()
    {
        UpdateBindingImmediate();
    }
}
