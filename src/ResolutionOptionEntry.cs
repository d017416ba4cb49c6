/*
 * A dropdown option for picking a resolution from ResolutionManager's list. On enable, and when
 * the manager reports a change, it copies the list, rebuilds the labels and selects the current
 * resolution. Apply sends the chosen entry back through CurrentAppResolution. Dropdown indices are
 * used directly as indices into the local copy, so both must come from the same snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;

public class ResolutionOptionEntry : AOptionEntry
{
	/// <summary>
	/// A snapshot of the manager's list; its order matches the dropdown options from the last
	/// OnServiceChanged.
	/// </summary>
	private List<Resolution> supportedResolutions;
	private TMP_Dropdown dropdown;

	[Injected] private ResolutionManager resolutionManager;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out resolutionManager));

		dropdown = GetComponentInChildren<TMP_Dropdown>();
	}

	protected override void OnEnableEx()
	{
		// Set before the base enable logic runs, so the list is in place for index lookups.
		supportedResolutions = resolutionManager.SupportedResolutions;
		base.OnEnableEx();
		dropdown.onValueChanged.AddListener(SelectionChanged);
	}

    protected override void OnDisableEx()
	{
		base.OnDisableEx();
		dropdown.onValueChanged.RemoveListener(SelectionChanged);
	}

	private void SelectionChanged(int arg0)
	{
		SetChanged();
	}

    protected override void OnServiceChanged()
    {
	    base.OnServiceChanged();

	    supportedResolutions = resolutionManager.SupportedResolutions;
	    dropdown.options.Clear();
        for (int i = 0; i < supportedResolutions.Count; i++)
        {
            // A zero rate means the manager merged the rates, so the label shows only the width
            // and height.
            if (supportedResolutions[i].refreshRate != 0)
                dropdown.options.Add(new TMP_Dropdown.OptionData(supportedResolutions[i].ToString()));
            else
                dropdown.options.Add(new TMP_Dropdown.OptionData($"{supportedResolutions[i].width} x {supportedResolutions[i].height}"));
        }

		dropdown.value = GetCurrentResolutionIdx();
		dropdown.RefreshShownValue();

		SetChanged();
    }

    protected override void ApplyOption()
	{
		var selectedResolution = supportedResolutions[dropdown.value];
		resolutionManager.CurrentAppResolution = selectedResolution;
	}

	protected override void CancelOption()
	{
	}

	protected override void SetValueFromProfile()
	{
		dropdown.value = GetCurrentResolutionIdx();
		dropdown.RefreshShownValue();
	}


	public override bool SomethingToApply()
	{
		// Null before the first enable, in which case nothing is reported.
		return supportedResolutions != null && GetCurrentResolutionIdx() != dropdown.value;
	}

	/// <summary>
	/// Tries an exact match first, then a match on size alone, for example 1920x1080@60 against a
	/// listed 1920x1080@0. It returns 0, the largest entry, when neither matches.
	/// </summary>
	public int GetCurrentResolutionIdx()
	{
		var curRes = resolutionManager.CurrentAppResolution;

		var idx = supportedResolutions.IndexOf(x => x.width == curRes.width && x.height == curRes.height && x.refreshRate == curRes.refreshRate);
		if (idx != -1)
			return idx;
		idx = supportedResolutions.IndexOf(x => x.width == curRes.width && x.height == curRes.height);
		if (idx != -1)
			return idx;
		else
			return 0;
	}
}
