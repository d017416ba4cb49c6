/*
 * A dropdown option for choosing a shadow preset from ShadowOptionsManager. Options are filled
 * with localized display names whenever the localizer changes. Apply assigns the chosen preset to
 * the manager, which stores its name and updates quality settings. The dropdown index equals the
 * preset's index in shadowPresets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;

public class ShadowOptionEntry : AOptionEntry
{
	private TMP_Dropdown dropdown;

	[Injected] private Localizer localizer;
	[Injected] private ShadowOptionsManager shadowOptionsManager;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out shadowOptionsManager), GetService(out localizer));

		dropdown = GetComponentInChildren<TMP_Dropdown>();
		// Registered once and removed in OnDestroyEx.
		dropdown.onValueChanged.AddListener(SelectionChanged);
	}

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        if (HasChanged(localizer))
        {
            dropdown.options.Clear();

            // Adds one option per preset in list order, keeping indices aligned with
            // shadowPresets.
            for (int i = 0; i < shadowOptionsManager.shadowPresets.Count; i++)
            {
                var localizedText = Localizer.Text(shadowOptionsManager.shadowPresets[i].presetDisplayNameLokaKey);
                dropdown.options.Add(new TMP_Dropdown.OptionData(localizedText));
            }

            dropdown.value = shadowOptionsManager.shadowPresets.IndexOf(shadowOptionsManager.selectedShadowPreset);
            dropdown.RefreshShownValue();
        }
    }

    protected override void OnDestroyEx()
    {
	    base.OnDestroyEx();
        dropdown.onValueChanged.RemoveListener(SelectionChanged);
    }

    private void SelectionChanged(int arg0)
	{
		SetChanged();
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
	}

	protected override void ApplyOption()
	{
		// The manager's setter persists the preset name and signals a change.
		shadowOptionsManager.selectedShadowPreset = shadowOptionsManager.shadowPresets[dropdown.value];
	}

	protected override void CancelOption()
	{
	}

	protected override void SetValueFromProfile()
	{
		dropdown.value = shadowOptionsManager.shadowPresets.IndexOf(shadowOptionsManager.selectedShadowPreset);
	}

	public override bool SomethingToApply()
	{
		// True when the dropdown differs from the manager's current preset.
		return shadowOptionsManager.shadowPresets != null && shadowOptionsManager.shadowPresets.IndexOf(shadowOptionsManager.selectedShadowPreset) != dropdown.value;
	}
}
