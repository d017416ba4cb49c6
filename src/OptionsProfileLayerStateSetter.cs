/*
 * Copies one saved option's string value into a layer of a StateManager found by name. It waits
 * for the profile and the state manager, then on each enable applies the current value and
 * subscribes to OptionChanged. It reacts only to its own key and unsubscribes on disable.
 */
using System;
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;

public class OptionsProfileLayerStateSetter : InitializationBehaviour
{
	[SerializeField] private SavedOptionConfig savedOption;
	[SerializeField] private String layer;
	[Injected] StateManager stateManager;
	[SerializeField] String stateManagerName;
	[Injected] OptionsProfile optionsProfile;
	
	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out optionsProfile),
			GetService(out stateManager, stateManagerName));
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		this.optionsProfile.OptionChanged += OptionsProfile_OptionChanged;
		this.UpdateLayerState();
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		this.optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
	}

	private void OptionsProfile_OptionChanged(string optionKey)
	{
		if(optionKey != this.savedOption.OptionKey)
			return;
		UpdateLayerState();
	}

	private void UpdateLayerState()
	{
		// Uses the key-based overload, so an unsaved option leaves the layer as it is instead of
		// applying the config default.
		if (this.optionsProfile.GetStringOptionValue(this.savedOption.OptionKey, out var v))
			stateManager.Set(layer, v);
	}
}
