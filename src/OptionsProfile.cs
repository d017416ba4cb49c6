/*
 * Stores game options as text in two dictionaries inside SerializedOptions: global options, and
 * per-device options keyed by the hardware model identifier. Both are saved through the protobuf
 * model serializer under the handler id "GameOptions". The typed float, bool and int accessors
 * convert to and from invariant-culture strings and pass through SetStringOptionValue. That method
 * keeps each key in only one of the two stores, and raises OptionChanged and SetChanged only when
 * the stored text actually changes. Reads check global options first, then device options. Getters
 * that take a SavedOptionConfig fall back to the config's default when a value is missing or
 * cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Profiles;
using DataProfile.ProtoBufModel;
using Newtonsoft.Json;
using UnityEngine;

public class OptionsProfile : AProfileDataHandler
{
	/// <summary>
	/// Passed to Deserialize as the callback for upgrading data saved with an older header version.
	/// </summary>
	public static ProtoBufModelsSerializer.OnDeserializationHeaderVersionUpgrade<SerializedOptions> SerializedOptionsUpgradeFunction;
	private SerializedOptions serializedOptions;
	/// <summary>
	/// Cached by DeviceOptions on first access and shared with the matching entry in
	/// serializedOptions.deviceOptions.
	/// </summary>
	private Dictionary<string, string> _deviceOptions;
	public event Action<string> OptionChanged;
	public override string ProfileDataHandlerId => "GameOptions";
	
	[CheatGuiInvokable(true, true)]
	public void CopyOptionsToSystemCopyBuffer()
	{
		// Serializes the whole options object as indented JSON, then logs it and copies it to the
		// clipboard.
		var options = JsonConvert.SerializeObject(serializedOptions, Formatting.Indented);
		CSDebug.Log(options);
		GUIUtility.systemCopyBuffer = options;
	}
	
	private Dictionary<string, string> GlobalOptions
	{
		get
		{
			// Without loaded options, this returns a temporary empty dictionary, so writes made
			// through it are lost.
			if (serializedOptions == null)
			{
				CSDebug.LogError("Accessing GlobalOptions when serializedOptions is null!", this);
				return new Dictionary<string, string>();
			}

			if (serializedOptions.globalOptions == null)
			{
				CSDebug.LogWarning("serializedOptions.globalOptions is null! Creating new", this);
				serializedOptions.globalOptions = new Dictionary<string, string>();
			}
			return serializedOptions.globalOptions;
		}
	}
	
	private Dictionary<string, string> DeviceOptions
	{
		get
		{
			if (this._deviceOptions == null)
			{
				var deviceID = HardwareModelIdentifier.Identifier;
				
				// A missing or null entry for this device is replaced with a new dictionary.
				// AddOrUpdate then stores that same instance, so writes to the cache reach the
				// serialized data.
				if (!this.serializedOptions.deviceOptions.TryGetValue(deviceID, out this._deviceOptions)
					|| this._deviceOptions == null)
				{
					this._deviceOptions = new Dictionary<string, string>();
				}

				this.serializedOptions.deviceOptions.AddOrUpdate(deviceID, this._deviceOptions);
			}
			return this._deviceOptions;
		}
	}

	public override void CreateInitialProfile()
	{
		Debug.Log("[OptionsProfile] No OptionsProfile exists. Creating initial profile!");
		serializedOptions = new SerializedOptions();
	}
	
	public override void ClearData()
	{
	}
	public override void Deserialize(byte[] data)
	{
		var status = ProtoBufModelsSerializer.Deserialize(
			Config_GameSDK.DataProfileSerializer,
			data,
			out serializedOptions,
			out _,
			SerializedOptionsUpgradeFunction);

		// On any failed status, all saved values are dropped and replaced by an empty
		// SerializedOptions.
		if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
		{
			Debug.LogError($"[OptionsProfile] Error deserializing SerializedOptions! (Creating default)\n{status}");
			this.serializedOptions = new SerializedOptions();

		}
	}
	
	public override byte[] Serialize()
	{
		var status = ProtoBufModelsSerializer.Serialize(
			Config_GameSDK.DataProfileSerializer,
			this.serializedOptions,
			null,
			false,
			out var data);

		if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
		{
			Debug.LogError($"[OptionsProfile] Error serializing SerializedOptions!\n{status}");
		}

		// The data is returned even when serialization reported an error.
		return data;
	}

	/// <summary>
	/// The return value says whether the option is saved anywhere, and result says whether it is a
	/// device option. For example, a key saved only globally returns true with result false, and an
	/// unknown key returns false with result false.
	/// </summary>
	public bool IsDeviceOption(string optionName, out bool result)
	{
		if (this.DeviceOptions.ContainsKey(optionName))
		{
			result = true;
			return true;
		}

		result = false;
		return this.GlobalOptions.ContainsKey(optionName);
	}

	public bool HasOptionValueSaved(string optionName, bool deviceOption)
	{
		return deviceOption
			? this.DeviceOptions.ContainsKey(optionName)
			: this.GlobalOptions.ContainsKey(optionName);
	}

	#region StringAPI

    public string GetStringOptionValue(SavedOptionConfig savedOptionConfig)
    {
		if (!this.GetStringOptionValue(savedOptionConfig.OptionKey, out var s))
		{
			return savedOptionConfig.GetStringDefaultValue();
		}

		return s;
    }

	public bool GetStringOptionValue(string optionName, out string value)
	{
		// If a key were in both stores, the global value would win. Setting a value removes the
		// key from the other store.
		return this.GlobalOptions.TryGetValue(optionName, out value) || this.DeviceOptions.TryGetValue(optionName, out value);
	}

	public void SetStringOptionValue(SavedOptionConfig optionConfig, string value)
	{
		this.SetStringOptionValue(optionConfig.OptionKey, value, optionConfig.DeviceOption);
	}

	public void SetStringOptionValue(string optionName, string value, bool deviceOption = false)
	{
		if (string.IsNullOrWhiteSpace(optionName))
		{
			CSDebug.LogError("Option with blank name is not allowed!", null);
			return;
		}

		var dictionary = deviceOption ? this.DeviceOptions : this.GlobalOptions;
		(deviceOption ? this.GlobalOptions : this.DeviceOptions).Remove(optionName);
		// Writing the same text again, such as "4" over "4", raises no event and marks nothing as
		// changed.
		if (!dictionary.TryGetValue(optionName, out var storedValue) || storedValue != value)
		{
			dictionary.AddOrUpdate(optionName, value);
			this.OptionChanged?.Invoke(optionName);
			SetChanged();
		}
	}

	#endregion

	#region FloatAPI

	public float GetFloatOptionValue(SavedOptionConfig savedOptionConfig)
	{
		if (!GetFloatOptionValue(savedOptionConfig.OptionKey, out float f))
		{
			return savedOptionConfig.GetFloatDefaultValue();
		}

		return f;
	}

	public bool GetFloatOptionValue(string optionName, out float value)
	{
		value = 0f;
		return this.GetStringOptionValue(optionName, out var text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	public void SetFloatOptionValue(SavedOptionConfig optionConfig, float value)
	{
		this.SetFloatOptionValue(optionConfig.OptionKey, value, optionConfig.DeviceOption);
	}

	public void SetFloatOptionValue(string optionName, float value, bool deviceOption = false)
	{
		this.SetStringOptionValue(optionName, value.ToString(CultureInfo.InvariantCulture), deviceOption);
	}
	
	#endregion

	#region BoolAPI

	public bool GetBoolOptionValue(SavedOptionConfig savedOptionConfig)
	{
		if (!GetBoolOptionValue(savedOptionConfig.OptionKey, out bool b))
		{
			return savedOptionConfig.GetBoolDefaultValue();
		}

		return b;
	}

	public bool GetBoolOptionValue(string optionName, out bool value)
	{
		value = false;
		// bool.ToString writes "True" or "False", and TryParse reads these back ignoring case.
		return this.GetStringOptionValue(optionName, out var text) && bool.TryParse(text, out value);
	}
	
	public void SetBoolOptionValue(SavedOptionConfig optionConfig, bool value)
	{
		this.SetBoolOptionValue(optionConfig.OptionKey, value, optionConfig.DeviceOption);
	}

	public void SetBoolOptionValue(string optionName, bool value, bool deviceOption = false)
	{
		this.SetStringOptionValue(optionName, value.ToString(), deviceOption);
	}
	#endregion

	#region IntAPI

	public int GetIntOptionValue(SavedOptionConfig savedOptionConfig)
	{
		if (!GetIntOptionValue(savedOptionConfig.OptionKey, out int p))
		{
			return savedOptionConfig.GetIntDefaultValue();
		}

		return p;
	}

	public bool GetIntOptionValue(string optionName, out int value)
	{
		value = 0;
		// NumberStyles.Float lets text such as "4" or "4.0", as written by SetFloatOptionValue, be
		// read as an int. Text with a nonzero fraction such as "4.5" fails to parse, and the
		// config overload then returns the default.
		return this.GetStringOptionValue(optionName, out var text) && int.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	public void SetIntOptionValue(SavedOptionConfig optionConfig, int value)
	{
		this.SetIntOptionValue(optionConfig.OptionKey, value, optionConfig.DeviceOption);
	}

	public void SetIntOptionValue(string optionName, int value, bool deviceOption = false)
	{
		// The invariant culture keeps stored numbers independent of the player's locale.
		this.SetStringOptionValue(optionName, value.ToString(CultureInfo.InvariantCulture), deviceOption);
	}
	#endregion

}
