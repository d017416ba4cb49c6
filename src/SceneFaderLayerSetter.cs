/*
 * Mirrors the fader into the state manager: the "SceneFader" state is "Fading" while the fade
 * value is above 0 and empty otherwise. The state manager is looked up with extra options, and
 * when it is null nothing is set.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;

public class SceneFaderLayerSetter : InitializationBehaviour
{
	[Injected]
	private SceneFader sceneFader;

	[Injected]
	private StateManager stateManager;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out sceneFader), GetService(out stateManager, null, false, true, false));
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		if (!(stateManager == null))
		{
			if (sceneFader.FadeValueNormalized > 0f)
			{
				stateManager.Set("SceneFader", "Fading");
			}
			else
			{
				stateManager.Set("SceneFader", "");
			}
		}
	}
}
