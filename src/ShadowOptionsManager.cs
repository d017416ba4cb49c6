/*
 * Chooses a shadow preset, stores its name in the options profile, and applies its shadow quality,
 * resolution and projection to QualitySettings. At startup the name comes from the profile or the
 * platform default, whichever applies, and otherwise from a fallback name. SetQualityToPreset then
 * resolves the name and applies it. Each preset maps platforms to ShadowOption assets, with a
 * fallback asset for other platforms. OnServiceChanged applies the settings again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

public class ShadowOptionsManager : SingletonInitializationBehaviour<ShadowOptionsManager>
{
	private const string SHADOWPRESET_KEY = "Shadow_Preset";

	/// <summary>
	/// Used when neither the profile nor a platform default supplies a name.
	/// </summary>
	public string defaultShadowFallback = "Medium";

	public List<DefaultShadowSettings> defaults = new List<DefaultShadowSettings>();
	public List<ShadowPreset> shadowPresets = new List<ShadowPreset>();

    [NonSerialized]
    private ShadowPreset _selectedShadowPreset;

	public ShadowPreset selectedShadowPreset
	{
		get { return _selectedShadowPreset; }
		set
		{
			// Assigning the same instance does nothing, so the profile is not written again.
			if (_selectedShadowPreset == value)
				return;
			_selectedShadowPreset = value;
			optionsProfile.SetStringOptionValue(SHADOWPRESET_KEY, _selectedShadowPreset.presetName, true); // dont queue, since it is not in the screen option scene
			SetChanged();
		}
	}

	private OptionsProfile optionsProfile;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out optionsProfile));

        // set default settings like applied after new install or overwrite
        var platform = PlatformHelper.GetPlatform(Application.platform);
        // Null when no default is configured for the running platform.
        var defaultSetting = defaults.FirstOrDefault(x => x.platform == platform);

        string presetName;
        optionsProfile.GetStringOptionValue(SHADOWPRESET_KEY, out presetName);
        if(defaultSetting != null)
		{
			// A stored "High" is kept unless alwaysOverwrite is set or nothing is stored; in those
			// cases the platform default name is used.
			if(defaultSetting.alwaysOverwrite || string.IsNullOrEmpty(presetName))
			{
                presetName = defaultSetting.defaultPresetName;
			}
        }

		if (string.IsNullOrEmpty(presetName))
			presetName = defaultShadowFallback;

		SetQualityToPreset(presetName, defaultSetting != null ? defaultSetting.alwaysOverwrite : false);
    }

	public void SetQualityToPreset(string presetName)
	{
		SetQualityToPreset(presetName, false);
	}

	/// <summary>
	/// An unknown name leaves the current preset in place but still applies settings.
	/// </summary>
	private void SetQualityToPreset(string presetName, bool isOverwrite)
	{
		var preset = shadowPresets.FirstOrDefault(x => x.presetName == presetName);
		if (preset != null)
		{
            string lastPresetName;
            optionsProfile.GetStringOptionValue(SHADOWPRESET_KEY, out lastPresetName);
            // The setter, which saves to the profile, is used only when the name differs from the
            // stored one and this is not an overwrite.
            if (preset.presetName != lastPresetName && !isOverwrite) // trigger profile save if update was triggered
            {
                selectedShadowPreset = preset;
            }
            else
            {
				// still need to update the actual quality settings
	            _selectedShadowPreset = preset;
                // The field is set directly here, so the profile is not written, but listeners are
                // still notified.
                SetChanged();
            }
		}

        SetQualitySettings();
	}

    protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		SetQualitySettings();
	}

	public void SetQualitySettings()
	{
		if (selectedShadowPreset == null)
		{
			Debug.LogError("Shadow settings not found!");
			return;
		}

		// Uses the preset's entry for this platform, or its fallback asset when none exists.
		var mapping = selectedShadowPreset.mapping.FirstOrDefault(x => x.platform == PlatformHelper.GetPlatform(Application.platform));
		var shadowSettings = mapping == null ? selectedShadowPreset.fallback : mapping.shadowOptions;

		// Each setting is assigned only when it differs from the current value.
		if (QualitySettings.shadows != shadowSettings.shadowQuality)
			QualitySettings.shadows = shadowSettings.shadowQuality;
		if (QualitySettings.shadowResolution != shadowSettings.shadowResolution)
			QualitySettings.shadowResolution = shadowSettings.shadowResolution;
		if (QualitySettings.shadowProjection != shadowSettings.shadowProjection)
			QualitySettings.shadowProjection = shadowSettings.shadowProjection;
	}

	[Serializable]
	public class DefaultShadowSettings
	{
		public PlatformHelper.Platform platform;
		public bool alwaysOverwrite;
		public string defaultPresetName = "Medium";
    }

    [Serializable]
    public class ShadowPreset
    {
	    [Serializable]
	    public class FXAssetContainer
	    {
		    public PlatformHelper.Platform platform;
		    public ShadowOption shadowOptions;
	    }

	    public string presetName;
        public string presetDisplayNameLokaKey;
        public ShadowOption fallback;
        public List<FXAssetContainer> mapping = new List<FXAssetContainer>();
    }
}

/// <summary>
/// An asset holding the three shadow settings that SetQualitySettings copies into QualitySettings.
/// </summary>
public class ShadowOption : ScriptableObject
{
    public ShadowQuality shadowQuality;
    public ShadowResolution shadowResolution;
    public ShadowProjection shadowProjection;
}
