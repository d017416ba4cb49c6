/*
 * Generic dropdown option whose items come from a serialized list filtered by the current
 * platform. Each item maps to a value key stored in the profile as an int, float or string. Two
 * dictionaries translate between dropdown index and value key in both directions. lastIdx holds
 * the index last loaded or applied, and SomethingToApply compares against it. With mustBeApplied
 * off, every pick is saved at once and nothing is ever pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;

public class DropdownOptionEntry : AOptionEntry
{
	[SerializeField, Tooltip("Allows String or Int saved value type")] private SavedOptionConfig savedOption;
	[SerializeField] private bool mustBeApplied = true;
	[SerializeField] private List<DropdownOption> options;
	Dictionary<int, string> idxOptionKeyMapping = new Dictionary<int, string>();
	Dictionary<string, int> optionKeyIdxMapping = new Dictionary<string, int>();
	TMP_Dropdown dropdown;
	/// <summary>
	/// Set to -1 when the saved value matches no item, so even index 0 then counts as pending.
	/// </summary>
	int lastIdx;

	bool callbackRegistered;

	[Injected]
	Localizer localizer;

	protected override IEnumerable AwakeEx()
	{
		yield return WaitAll
			(
				base.AwakeEx(),
				GetService(out localizer)
			);

		dropdown = GetComponentInChildren<TMP_Dropdown>(true);
	}

	/// <summary>
	/// The flag keeps the listener added at most once. SetValueFromProfile drops the listener while
	/// it sets the value, so loading does not look like a user pick.
	/// </summary>
	void RegisterCallback()
	{
		if (callbackRegistered)
		{
			return;
		}
	
		callbackRegistered = true;
		dropdown.onValueChanged.AddListener(ValueChanged);
	}

	void UnRegisterCallback()
	{
		if (!callbackRegistered)
		{
			return;
		}
		
		callbackRegistered = false;
		dropdown.onValueChanged.RemoveListener(ValueChanged);
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();

		if (HasChanged(localizer))
		{
			UnRegisterCallback();
			InitializeOptions();
			RegisterCallback();
			SetValueFromProfile();
		}
	}

	void InitializeOptions()
	{
		dropdown.options.Clear();
		idxOptionKeyMapping.Clear();
		optionKeyIdxMapping.Clear();

		int sourceIdx = 0;
		for (int i = 0; i < options.Count; i++)
		{
			DropdownOption option = options[i];

			// sourceIdx counts only the kept items. With options A, B and C where B is
			// unavailable, A maps to 0 and C to 1. A repeated ValueKey makes Dictionary.Add throw.
			if (PlatformHelper.HasPlatformFlag(option.AvailablePlatforms, PlatformHelper.GetPlatform()))
			{
				dropdown.options.Add(new TMP_Dropdown.OptionData(Localizer.Text(option.LokaKey)));
				int idx = sourceIdx++;
				idxOptionKeyMapping.Add(idx, option.ValueKey);
				optionKeyIdxMapping.Add(option.ValueKey, idx);
			}
		}
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		UnRegisterCallback();
	}

	protected override void CancelOption()
	{
		if(mustBeApplied)
		SaveValue(lastIdx);
	}

	protected override void ApplyOption()
	{
		if(mustBeApplied)
		SaveValue(lastIdx = dropdown.value);
	}

	protected override void SetValueFromProfile()
	{
		UnRegisterCallback();

		// Int options are read as numbers and turned back into text to find their key; every other
		// type is read as a string.
		string lastSavedValueKey = savedOption.DataType == SavedOptionConfig.OptionDataType.Int
			? optionsProfile.GetIntOptionValue(savedOption).ToString()
			: optionsProfile.GetStringOptionValue(savedOption);

		if (!optionKeyIdxMapping.TryGetValue(lastSavedValueKey, out int dropdownIdx))
		{
			dropdownIdx = 0;
			lastIdx = -1;
		}
		else
		{
			lastIdx = dropdownIdx;
		}

		dropdown.value = dropdownIdx;
		dropdown.RefreshShownValue();

		RegisterCallback();
	}

	private void ValueChanged(int idx)
	{
		SetChanged();
		if(!mustBeApplied)
		{
			SaveValue(idx);
		}
	}

	void SaveValue(int idx)
    {
		if (idxOptionKeyMapping.TryGetValue(idx, out string valueKey))
		{
			switch (savedOption.DataType)
			{
				case SavedOptionConfig.OptionDataType.Int:
					// Invariant culture makes "0.5" parse the same way in every locale. Text that
					// fails to parse saves nothing.
					if (!int.TryParse(valueKey, NumberStyles.Any, CultureInfo.InvariantCulture, out int intValue)) return;
					optionsProfile.SetIntOptionValue(savedOption, intValue);
					return;
				case SavedOptionConfig.OptionDataType.Float:
					if (!float.TryParse(valueKey, NumberStyles.Any, CultureInfo.InvariantCulture, out float floatValue)) return;
					optionsProfile.SetFloatOptionValue(savedOption, floatValue);
					return;
				case SavedOptionConfig.OptionDataType.String:
					optionsProfile.SetStringOptionValue(savedOption, valueKey);
					return;
				default:
					return;
			}
		}
	}

	public override bool SomethingToApply()
	{
		return mustBeApplied && lastIdx != dropdown.value;
	}

	[Serializable]
	public class DropdownOption
	{
		[SerializeField] private PlatformHelper.PlatformFlags _availablePlatforms;
		[SerializeField] private string _valueKey;
		[SerializeField] private string _lokaKey;

		public PlatformHelper.PlatformFlags AvailablePlatforms => _availablePlatforms;
		public string ValueKey => _valueKey;
		public string LokaKey => _lokaKey;
	}
}
