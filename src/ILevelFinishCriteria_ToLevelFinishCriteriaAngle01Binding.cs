/*
 * Turns an angle-range finish criterion's signed angle (-1..1) into a 0..1 value, recomputed every
 * LateUpdate.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class ILevelFinishCriteria_ToLevelFinishCriteriaAngle01Binding : BindingToBinding<ILevelFinishCriteria, float>
{
    protected override float GetData()
    {
        // The source criterion is expected to be a FinishCriteria_AngleRange.
        var angleMinus1Plus1 = (Source.Data as FinishCriteria_AngleRange).SignedAngleMinus1Plus1;
        // With negativeValues on, the negative half is mirrored: -0.4 becomes 0.4, while positive
        // inputs clamp to 0. With it off, -0.4 becomes 0.
        if (negativeValues)
        {
            return Mathf.Clamp01(angleMinus1Plus1 * -1f);
        }

        return Mathf.Clamp01(angleMinus1Plus1);
    }

    [SerializeField] private bool negativeValues = false;

    private void LateUpdate()
    {
        UpdateBindingImmediate();
    }
}
