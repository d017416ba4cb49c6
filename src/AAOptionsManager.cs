/*
 * Keeps the anti-aliasing presets and turns the selected one into an MSAA sample count. The count
 * goes on the URP asset when one is active and on the built-in quality settings otherwise. At
 * start the preset name comes from the saved profile value. The platform default replaces it when
 * nothing is saved or when that default always overwrites, and defaultAAFallback fills it if it is
 * still empty. The selection is stored under one profile key, and every service change re-applies
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

public class AAOptionsManager : SingletonInitializationBehaviour<AAOptionsManager>
{
	const string AAPRESET_KEY = "AA_Preset";

	public string defaultAAFallback = "2xMSAA";

	[SerializeField]
	List<DefaultAASettings> _defaults = new List<DefaultAASettings>();

	[SerializeField]
	List<AAPreset> _aAPresets = new List<AAPreset>();

	AAPreset _selectedAAPreset;

	[Injected]
	OptionsProfile optionsProfile;

	[CheatGuiDisplayable(false, true, true)]
	public bool IsUsingSRP => QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) != null;

	[CheatGuiDisplayable(false, true, true)]
	public bool IsUsingURP => RuntimeURPInstanceHandler.RenderPipelineAsset != null;

	[CheatGuiDisplayable(true, true, true)]
	public int MSAA
	{
		get => IsUsingURP ? RuntimeURPInstanceHandler.RenderPipelineAsset.msaaSampleCount : QualitySettings.antiAliasing;
		set
		{
			// URP takes 1 as its lowest sample count, so a preset value of 0 becomes 1 here, while
			// the built-in path receives 0.
			if (IsUsingURP)
			{
				if (value == 0)
				{
					value = 1;
				}

				RuntimeURPInstanceHandler.RenderPipelineAsset.msaaSampleCount = value;
			}
			else
			{
				QualitySettings.antiAliasing = value;
			}
		}
	}

	public AAPreset selectedAAPreset
	{
		get => _selectedAAPreset;
		set
		{
			// Compared by reference, so setting the same preset again neither saves nor raises a
			// change.
			if (_selectedAAPreset == value)
				return;

			_selectedAAPreset = value;
			optionsProfile.SetStringOptionValue(AAPRESET_KEY, _selectedAAPreset.presetName);
			SetChanged();
		}
	}

	public List<DefaultAASettings> Defaults => _defaults;

	public List<AAPreset> AAPresets => _aAPresets;

	protected override IEnumerable AwakeEx()
	{
		yield return WaitAll(base.AwakeEx(),
							GetService(out optionsProfile)
		);

		PlatformHelper.Platform platform = PlatformHelper.GetPlatform(Application.platform);

		DefaultAASettings defaultSettings = _defaults.FirstOrDefault(x => x.platform == platform);

		optionsProfile.GetStringOptionValue(AAPRESET_KEY, out string savedPreset);

		if (defaultSettings != null)
		{
			// Example: with "X" saved and a platform default that does not always overwrite, "X"
			// stays; with alwaysOverwrite set or nothing saved, the default's preset name is used.
			if (defaultSettings.alwaysOverwrite || string.IsNullOrEmpty(savedPreset))
			{
				savedPreset = defaultSettings.defaultPresetName;
			}
		}

		if (string.IsNullOrEmpty(savedPreset))
		{
			savedPreset = defaultAAFallback;
		}

		SetQualityToPreset(savedPreset, defaultSettings != null ? defaultSettings.alwaysOverwrite : false);
	}

	public void SetQualityToPreset(string presetName)
	{
		SetQualityToPreset(presetName, false);
	}

	private void SetQualityToPreset(string presetName, bool isOverwrite)
	{
		AAPreset preset = _aAPresets.FirstOrDefault(x => x.presetName == presetName);

		if (preset != null)
		{
			optionsProfile.GetStringOptionValue(AAPRESET_KEY, out string savedPreset);

			// A name that differs from the saved one goes through the setter and is stored.
			// Otherwise, or when the platform default forces it, only the field is set and the
			// profile keeps its old value.
			if (preset.presetName != savedPreset && !isOverwrite)
			{
				selectedAAPreset = preset;
			}
			else
			{
				_selectedAAPreset = preset;
				SetChanged();
			}
		}

		// Runs even when no preset matched the name, applying whatever was selected before.
		SetQualitySettings();
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		SetQualitySettings();
	}

	public void SetQualitySettings()
	{
		if (selectedAAPreset == null)
		{
			Debug.LogError("AA settings not found!");
			return;
		}

		MSAA = selectedAAPreset.value;
	}

	[Serializable]
	public class DefaultAASettings
	{
		public PlatformHelper.Platform platform;
		public string defaultPresetName = "2xMSAA";
		public bool alwaysOverwrite;
	}

	[Serializable]
	public class AAPreset
	{
		public string presetName;
		public string presetDisplayNameLokaKey;

		// msaa
		public int value;
	}
}
