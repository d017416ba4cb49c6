/*
 * Moves its output toward the source float by at most deltaPerSecond units per second.
 */
using ZALVETIA.Essentials;
using UnityEngine;


public class FloatBindingValueInterpolator : BindingToBinding<float, float>
{
	[SerializeField]
	private float deltaPerSecond = 1f;
	[SerializeField]
	private bool skipFirstFrameSetInterpolation = true;

	private float currentValue;
	private int firstSetFrame = -1;

	void LateUpdate()
	{
		// Keeps pushing updates frame after frame until currentValue reaches the source.
		if (currentValue != Source.Data)
		{
			UpdateBindingImmediate();
		}
	}

	protected override float GetData()
	{
		// While unbound, or again in that same frame, the output jumps straight to the source
		// instead of gliding.
		if (skipFirstFrameSetInterpolation && (!IsBound || Time.frameCount == firstSetFrame))
		{
			firstSetFrame = Time.frameCount;
			currentValue = Source.Data;
		}
		else
		{
			currentValue = Mathf.MoveTowards(currentValue, Source.Data, deltaPerSecond * Time.deltaTime);
		}
		return currentValue;
	}
}
