/*
 * At startup, seeds the options profile with each configured option's default value. It uses the
 * settings of the override for the current platform when one exists, and skips options that
 * already have a saved value unless AlwaysOverride is set. It then keeps in PlatformEntries the
 * entries whose base reports Valid and that have an object reference. While enabled, it passes
 * profile changes on as its own change. SaveOptions and CancelOptions raise their events for
 * listeners first, then mark the manager as changed. A cheat GUI section lists each option's
 * current value and greys out entries that are not in PlatformEntries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

/// <summary>
/// Makes its Unity event functions run before scripts that keep the default order of 0.
/// </summary>
[DefaultExecutionOrder(-50)]
public class OptionsManager : SingletonInitializationBehaviour<OptionsManager>, IPlatformDependentObjectReferences
{
	public List<OptionEntry> PlatformEntries { get; private set; } = new List<OptionEntry>();
	[Injected] private OptionsProfile optionsProfile;
	[SerializeField] private List<OptionEntry> optionsEntries;
	public List<OptionEntry> OptionsEntries => optionsEntries;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out optionsProfile)
		);
		
		var platform = PlatformHelper.GetPlatform();
		foreach (var optionsEntry in optionsEntries)
		{
			if(optionsEntry.SavedOptionConfig == null)
				continue;
			var item = optionsEntry.SavedOptionConfig;

			// Takes the first override for this platform, or null when none matches, which falls
			// back to the base settings.
			var settings = item.OverrideSettings
				.FirstOrDefault(x => x.Platform == platform)?.Settings;
			if (settings == null)
			{
				settings = item.Settings;
			}
			
			// The value is checked in the store that matches DeviceOption. For example, a device
			// option already saved on this hardware keeps its value unless AlwaysOverride is true.
			if(!settings.AlwaysOverride && optionsProfile.HasOptionValueSaved(item.OptionKey, item.DeviceOption))
				continue;
					
			switch (item.DataType)
			{
				case SavedOptionConfig.OptionDataType.Bool:
					// bool.Parse throws on any text other than true or false, ignoring case. The
					// numeric cases use culture-neutral parsing, so "0.5" is read the same under
					// any locale.
					optionsProfile.SetBoolOptionValue(item.OptionKey,
						bool.Parse(settings.DefaultValue),
						item.DeviceOption);
					break;
				case SavedOptionConfig.OptionDataType.Float:
					optionsProfile.SetFloatOptionValue(item.OptionKey,
						CultureNeutralParse.Float(settings.DefaultValue),
						item.DeviceOption);
					break;
				case SavedOptionConfig.OptionDataType.Int:
					optionsProfile.SetIntOptionValue(item.OptionKey,
						CultureNeutralParse.Int(settings.DefaultValue),
						item.DeviceOption);
					break;
				case SavedOptionConfig.OptionDataType.String:
					optionsProfile.SetStringOptionValue(item.OptionKey,
						settings.DefaultValue,
						item.DeviceOption);
					break;
			}
		}

		// This is built after seeding, from every configured entry, including entries without a
		// SavedOptionConfig.
		PlatformEntries = OptionsEntries
			.Where(x => x.Valid && x.ObjectReference != null).ToList();
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		optionsProfile.Changed += OptionsProfile_Changed;
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		optionsProfile.Changed -= OptionsProfile_Changed;
	}
	
	private void OptionsProfile_Changed(IDependencyObject obj)
	{
		this.SetChanged();
	}
	
	public event Action OnApplyOptions;
	public void SaveOptions()
	{
		// Listeners run before the manager flags itself as changed.
		OnApplyOptions?.Invoke();
		this.SetChanged();
	}

	public event Action OnCancelOptions;
	public void CancelOptions()
	{
		OnCancelOptions?.Invoke();
		this.SetChanged();
	}
	
	[CheatGuiCustomContent]
	private Cursor Draw(Cursor cursor, bool isRenderPass)
	{
		foreach (var element in optionsEntries.Where(x=>x.SavedOptionConfig != null))
		{
			var item = element.SavedOptionConfig;
			// Uses the text after the last underscore of the asset name, so "Option_Graphics_MSAA"
			// gives "MSAA". A name without an underscore gives LastIndexOf -1 plus 1, which is 0,
			// so the whole name is used.
			var label = item.name.Substring(item.name.LastIndexOf("_") + 1);
			
			var settings = item.OverrideSettings
				.FirstOrDefault(x => x.Platform == PlatformHelper.GetPlatform())?.Settings;
			if (settings == null)
			{
				settings = item.Settings;
			}
			
			if (settings.AlwaysOverride)
				label += " [AlwaysOverride]";
			
			var guiOld = GUI.enabled;
			// An entry is enabled only if PlatformEntries holds the same config with the same
			// object reference.
			GUI.enabled = PlatformEntries.Any(x =>
				x.SavedOptionConfig == item &&
				x.ObjectReference == element.ObjectReference);

			switch (item.DataType)
			{
				case SavedOptionConfig.OptionDataType.String:
					CheatGui.Label(ref cursor, isRenderPass,
						optionsProfile.GetStringOptionValue(item), label,
						CheatGui.CheatGUILabelStyle.Light_CenterRight);
					break;
				case SavedOptionConfig.OptionDataType.Float:
					CheatGui.Label(ref cursor, isRenderPass,
						optionsProfile.GetFloatOptionValue(item).ToString(), label,
						CheatGui.CheatGUILabelStyle.Light_CenterRight);
					break;
				case SavedOptionConfig.OptionDataType.Bool:
					CheatGui.Label(ref cursor, isRenderPass,
						optionsProfile.GetBoolOptionValue(item).ToString(), label,
						CheatGui.CheatGUILabelStyle.Light_CenterRight);
					break;
				case SavedOptionConfig.OptionDataType.Int:
					CheatGui.Label(ref cursor, isRenderPass,
						optionsProfile.GetIntOptionValue(item).ToString(), label,
						CheatGui.CheatGUILabelStyle.Light_CenterRight);
					break;
			}

			// Restores the previous enabled state so that later cheat GUI drawing is not greyed
			// out.
			GUI.enabled = guiOld;
		}

		return cursor;
	}
}
