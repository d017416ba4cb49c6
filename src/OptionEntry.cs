/*
 * Serializable inspector entry that pairs a saved option config with an optional group name. Its
 * base supplies the Valid and ObjectReference members that OptionsManager uses to pick platform
 * entries.
 */
using System;
using ZALVETIA.Essentials;
using UnityEngine;

[Serializable]
public class OptionEntry : APlatformDependentReference
{
	public string OptionGroup => optionGroup;
	public SavedOptionConfig SavedOptionConfig => savedOptionConfig;
	
	[SerializeField, Tooltip("Optional: Options can be grouped if needed for i.e. ui creation")] 
	private string optionGroup;
	[SerializeField] private SavedOptionConfig savedOptionConfig;
}
