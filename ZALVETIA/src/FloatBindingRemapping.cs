/*
 * Passes a float binding through an AnimationCurve; an unbound source or NaN gives 0, and
 * infinities pass through without being evaluated.
 */
using ZALVETIA.Essentials;
using UnityEngine;


public class FloatBindingRemapping : BindingToBinding<float, float>
{
[SerializeField]
private AnimationCurve remap = AnimationCurve.Constant(0, 1, 1);

protected override float GetData()
{
	if (!Source.IsBound)
	{
		return 0;
	}
	return (float.IsNaN(Source.Data) ? 0 : float.IsNegativeInfinity(Source.Data) ? float.NegativeInfinity : float.IsPositiveInfinity(Source.Data) ? float.PositiveInfinity : remap.Evaluate(Source.Data));
}
}
