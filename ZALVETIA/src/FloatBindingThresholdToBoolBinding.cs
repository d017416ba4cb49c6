/*
 * Yields true when the source reaches the threshold, inclusive; invert flips the result.
 */
using ZALVETIA.Essentials;
using UnityEngine;


public class FloatBindingThresholdToBoolBinding : BindingToBinding<float, bool>
{
[SerializeField]
private float threshold = 1f;

[SerializeField]
private bool invert;

protected override bool GetData(float source)
{
	return (source >= threshold ? true : false) != invert;
}
}
