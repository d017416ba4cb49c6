/*
 * Removes chosen entries from the options manager's platform list unless the game runs in debug
 * launch mode. The mode comes from an environment variable read before any scene loads. When that
 * variable is absent, a serialized flag decides instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class AmazonLunaOptionsHandler : InitializationBehaviour
{
	[Injected]
	private OptionsManager optionsManager;

	[SerializeField] private string optionsManagerName;
	[SerializeField] private bool solStice_Fallback_Launch_Mode_isDebug;
	[SerializeField] private List<GameObject> optionEntryPrefabsToExclude;
	private Dictionary<string, OptionEntry> optionEntriesByObjectName;

	private static bool wasSolsticeVariableSet;
	private static bool isSolstice_Debug_Launch_Mode;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	public static void SetupResolutionFromCommandLine()
	{
		// DEBUG turns debug mode on. RELEASE also forces 1920x1080 exclusive fullscreen. Any other
		// non-empty value counts as set and leaves debug off.
		string envValue = Environment.GetEnvironmentVariable("SOLSTICE_LAUNCH_MODE");

		if (string.IsNullOrEmpty(envValue))
		{
			wasSolsticeVariableSet = false;
			return;
		}

		wasSolsticeVariableSet = true;

		if (envValue == "DEBUG")
		{
			isSolstice_Debug_Launch_Mode = true;
		}
		else if (envValue == "RELEASE")
		{
			Screen.SetResolution(1920, 1080, FullScreenMode.ExclusiveFullScreen);
			isSolstice_Debug_Launch_Mode = false;
		}
	}

	protected override IEnumerable AwakeEx()
	{
		yield return WaitAll(base.AwakeEx(),
							GetService(out optionsManager, optionsManagerName, false, true, false)
		);

		if (optionEntriesByObjectName == null)
		{
			optionEntriesByObjectName = new Dictionary<string, OptionEntry>();
		}

		// Entries are keyed by their object's name, which is then matched against the exclusion
		// prefabs' names. Two entries with the same name make ToDictionary throw.
		optionEntriesByObjectName = optionsManager.PlatformEntries.ToDictionary(x => x.ObjectReference.name);

		bool isDebug = isSolstice_Debug_Launch_Mode;

		if (!wasSolsticeVariableSet)
		{
			isDebug = solStice_Fallback_Launch_Mode_isDebug;
		}

		if (!isDebug)
		{
			ExcludeOptionEntries();
		}
	}

	private void ExcludeOptionEntries()
	{
		// One failure ends the loop and is only logged, so later exclusions are skipped.
		try
		{
			foreach (GameObject entryObject in optionEntryPrefabsToExclude)
			{
				if (optionEntriesByObjectName.ContainsKey(entryObject.name))
				{
					optionsManager.PlatformEntries.Remove(optionEntriesByObjectName[entryObject.name]);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message, this);
		}
	}
}
