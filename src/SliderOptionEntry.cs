/*
 * A slider option that stores a float in the options profile through a chosen curve. Loading
 * converts the stored value to a slider position with the inverse curve. Saving converts the
 * position forward with the curve. Without mustBeApplied every move is saved at once. With
 * mustBeApplied, moves are saved on each change if mustBeApplied_continousSet is set, otherwise
 * only on Apply. Cancel writes back lastValue, the position at the last load or apply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SliderOptionEntry : AOptionEntry
{
	public enum SliderValueFunction
	{
		Linear = 0,
		Exponential,
		Quadratic
	}

	[SerializeField]
	private SavedOptionConfig savedOption;

    [SerializeField]
    private SliderValueFunction sliderFunction;

    [SerializeField]
    [Tooltip("(only when mustBeApplied == true) True: The option changes the profile each frame it is changed. False: The options changes the profile once on apply")]
    private bool mustBeApplied_continousSet = true;

    [SerializeField]
    private bool mustBeApplied;

    private Slider slider;

	private float lastValue;

	private bool callbackRegistered;

	/// <summary>
	/// Normalizes to 0..1, applies the curve, and maps back to the range; both curves send 0 to 0
	/// and 1 to 1. For a range of 0..100 and v=50, t=0.5 gives 41.4 for Exponential (2^0.5−1) and
	/// 25 for Quadratic.
	/// </summary>
	private float TransformByFunction(float v)
	{
		var interpolator = Mathf.InverseLerp(slider.minValue, slider.maxValue, v);
		float interpolatedValue;
		switch(sliderFunction)
		{
			case SliderValueFunction.Linear: interpolatedValue = interpolator; break;
			case SliderValueFunction.Exponential: interpolatedValue = Mathf.Exp(interpolator * Mathf.Log(2.0f)) - 1.0f; break;
			case SliderValueFunction.Quadratic: interpolatedValue = (interpolator * interpolator); break;
			default: interpolatedValue = interpolator; break;
		}

        return Mathf.Lerp(slider.minValue, slider.maxValue, interpolatedValue);
    }

    /// <summary>
    /// The exact inverse of TransformByFunction: log2(1+t) and sqrt(t). For example, 41.4 gives
    /// t=0.414 and log2(1.414)=0.5, which returns 50.
    /// </summary>
    private float InverseTransformByFunction(float v)
    {
		var interpolator = Mathf.InverseLerp(slider.minValue, slider.maxValue, v);
		float interpolatedValue;
		switch(sliderFunction)
		{
			case SliderValueFunction.Linear: interpolatedValue = interpolator; break;
			case SliderValueFunction.Exponential: interpolatedValue = Mathf.Log(1 + interpolator) / Mathf.Log(2.0f); break;
            case SliderValueFunction.Quadratic: interpolatedValue = Mathf.Sqrt(interpolator); break;
            default: interpolatedValue = interpolator; break;
		}

        return Mathf.Lerp(slider.minValue, slider.maxValue, interpolatedValue);
    }

    private void RegisterCallback()
    {
	    // The flag stops the listener from being added twice.
	    if (callbackRegistered)
		    return;
	    callbackRegistered = true;
	    slider.onValueChanged.AddListener(ValueChanged);
    }

    private void UnRegisterCallback()
    {
	    if (!callbackRegistered)
		    return;
	    callbackRegistered = false;
	    slider.onValueChanged.RemoveListener(ValueChanged);
    }

    protected override IEnumerable AwakeEx()
	{
		yield return base.AwakeEx();

		// The true argument also finds a Slider on an inactive child.
		slider = GetComponentInChildren<Slider>(true);
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		// Stops reacting while disabled; the next SetValueFromProfile registers the listener
		// again.
		UnRegisterCallback();
	}

	protected override void CancelOption()
	{
		// Writes back the position from the last load or apply, undoing continuous writes; the
		// slider itself is not moved.
		if (mustBeApplied)
			SaveValue(lastValue);
	}

	protected override void ApplyOption()
	{
		// Records the position as the new lastValue before saving it.
		if (mustBeApplied)
			SaveValue(lastValue = slider.value);
	}

	protected override void SetValueFromProfile()
	{
        // Unhooked while the slider is set, so loading neither marks the entry changed nor saves
        // again.
        UnRegisterCallback();

        float v = optionsProfile.GetFloatOptionValue(savedOption);
		slider.value = InverseTransformByFunction(v);
        lastValue = slider.value;

        RegisterCallback();
    }

    private void ValueChanged(float value)
	{
		SetChanged();

		// write value also on continous set to profile - if configured / when no apply is necessary
		if (!mustBeApplied || mustBeApplied_continousSet)
			SaveValue(value);
	}

	private void SaveValue(float value)
	{
        optionsProfile.SetFloatOptionValue(savedOption, TransformByFunction(value));
    }

	public override bool SomethingToApply()
	{
		// Exact float comparison against the position at the last load or apply.
		return mustBeApplied && (lastValue != slider.value);
	}
}
