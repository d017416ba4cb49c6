/*
 * Describes one saved option as a ScriptableObject: its profile key, its value type, a device
 * flag, and default settings with optional per-platform overrides. The typed getters resolve the
 * settings for a platform, defaulting to the current one. They then check that the requested type
 * matches dataType and parse the stored default string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

public class SavedOptionConfig : ScriptableObject
{
    public string OptionKey => this.optionKey;
    public OptionDataType DataType => dataType;
    public bool DeviceOption => deviceOption;
    public OptionEntrySettings Settings => settings;
    public List<PlatformOptionEntries> OverrideSettings => overrideSettings;

    [SerializeField]
    private string optionKey;
    [SerializeField]
    private OptionDataType dataType = OptionDataType.Bool;
    [SerializeField]
    private bool deviceOption;
    [SerializeField]
    private OptionEntrySettings settings;
    [SerializeField]
    private List<PlatformOptionEntries> overrideSettings;

    public OptionEntrySettings GetPlatformSettings(PlatformHelper.Platform platform)
    {
        // The first override with a matching platform wins. A missing override, or one whose
        // Settings is null, falls back to the shared settings.
        PlatformOptionEntries found = this.overrideSettings.FirstOrDefault(x => x.Platform == platform);
        return found?.Settings ?? this.settings;
    }

    public string GetStringDefaultValue()
    {
        return GetStringDefaultValue(PlatformHelper.GetPlatform());
    }

    public string GetStringDefaultValue(PlatformHelper.Platform platform)
    {
        OptionEntrySettings currentSettings = this.GetPlatformSettings(platform);

        // A type mismatch logs an error and returns the type's default, here null; the same
        // pattern gives 0 or false in the other getters.
        if (this.dataType != OptionDataType.String)
        {
            CSDebug.LogError($"SavedOption {base.name.Quoted()} is not of type String!", this);
            return default;
        }

        return currentSettings.DefaultValue;
    }

    public float GetFloatDefaultValue()
    {
        return GetFloatDefaultValue(PlatformHelper.GetPlatform());
    }

    public float GetFloatDefaultValue(PlatformHelper.Platform platform)
    {
        OptionEntrySettings currentSettings = this.GetPlatformSettings(platform);

        if (this.dataType != OptionDataType.Float)
        {
            CSDebug.LogError($"SavedOption {base.name.Quoted()} is not of type Float!", this);
            return default;
        }

        // Invariant culture means defaults must use a dot, e.g. "0.75" parses to 0.75 on every
        // locale. A malformed or empty string makes Parse throw.
        return Single.Parse(currentSettings.DefaultValue, System.Globalization.CultureInfo.InvariantCulture);
    }

    public int GetIntDefaultValue()
    {
        return GetIntDefaultValue(PlatformHelper.GetPlatform());
    }

    public int GetIntDefaultValue(PlatformHelper.Platform platform)
    {
        OptionEntrySettings currentSettings = this.GetPlatformSettings(platform);

        if (this.dataType != OptionDataType.Int)
        {
            CSDebug.LogError($"SavedOption {base.name.Quoted()} is not of type Int!", this);
            return default;
        }

        // The same rule applies here: "2" gives 2, while "2.0" or an empty string throws.
        return Int32.Parse(currentSettings.DefaultValue, System.Globalization.CultureInfo.InvariantCulture);
    }

    public bool GetBoolDefaultValue()
    {
        return GetBoolDefaultValue(PlatformHelper.GetPlatform());
    }

    public bool GetBoolDefaultValue(PlatformHelper.Platform platform)
    {
        OptionEntrySettings currentSettings = this.GetPlatformSettings(platform);

        if (this.dataType != OptionDataType.Bool)
        {
            CSDebug.LogError($"SavedOption {base.name.Quoted()} is not of type Bool!", this);
            return default;
        }

        // bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
        return bool.Parse(currentSettings.DefaultValue);
    }

    public enum OptionDataType
    {
        /// <summary>
        /// Values are serialized as numbers, so reordering or renumbering them changes the meaning
        /// of existing assets.
        /// </summary>
        Bool = 0,
        String,
        Int,
        Float
    }

    /// <summary>
    /// Defaults are stored as strings for every data type and parsed by the typed getters above.
    /// </summary>
    [Serializable]
    public class OptionEntrySettings
    {
        public string DefaultValue => defaultValue;
        public bool AlwaysOverride => alwaysOverride;

        [SerializeField]
        private string defaultValue;
        [SerializeField]
        private bool alwaysOverride;
    }

    [Serializable]
    public class PlatformOptionEntries
    {
        public PlatformHelper.Platform Platform => platform;
        public OptionEntrySettings Settings => settings;

        [SerializeField]
        private PlatformHelper.Platform platform;
        [SerializeField]
        private OptionEntrySettings settings;
    }
}
