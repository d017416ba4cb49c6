/*
 * Snaps a float binding to a multiple of stepSize by flooring, rounding or ceiling.
 */
using ZALVETIA.Essentials;
using UnityEngine;


public class FloatBindingToSteppedValueBinding : BindingToBinding<float, float>
{
private enum StepType
{
	Floor,
	Round,
	Ceil
}

[SerializeField]
private StepType stepType = StepType.Round;
[SerializeField]
private float stepSize;

protected override float GetData(float source)
{
	// With stepSize 0.5 and source 1.3 the quotient is 2.6, so Floor gives 1.0, Round gives 1.5
	// and Ceil gives 1.5.
	switch (stepType)
	{
		case StepType.Floor:
			return stepSize * Mathf.FloorToInt(source / stepSize);
		case StepType.Ceil:
			return stepSize * Mathf.CeilToInt(source / stepSize);
		default:
			return stepSize * Mathf.RoundToInt(source / stepSize);
	}
}
}
