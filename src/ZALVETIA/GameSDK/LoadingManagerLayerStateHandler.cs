/*
 * Switches layer states to follow the LoadingManager. On each OnServiceChanged call, Unloaded,
 * Loading and Ready apply every entry of setWhileLoading, while Loaded applies
 * setWhenLoadingComplete. Every entry is passed to StateManager.Set with false as its second
 * argument. DefaultExecutionOrder(-1) runs this component ahead of default-ordered ones.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
	[DefaultExecutionOrder(-1)]
	public class LoadingManagerLayerStateHandler : InitializationBehaviour
	{
		[SerializeField]
		private List<LayerState> setWhileLoading;
		[SerializeField]
		private List<LayerState> setWhenLoadingComplete;

		[Injected]
		private LoadingManager loadingManager;
		[Injected]
		private StateManager stateManager;

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out loadingManager),
				GetService(out stateManager)
			);
		}

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			// Ready counts as still loading; only Loaded applies the completion states.
			switch(loadingManager.State)
			{
				case LoadingManager.LoadingState.Unloaded:
				case LoadingManager.LoadingState.Loading:
				case LoadingManager.LoadingState.Ready:
					for(int i = 0; i < setWhileLoading.Count; i++)
						stateManager.Set(setWhileLoading[i], false);
					return;
				case LoadingManager.LoadingState.Loaded:
					for(int i = 0; i < setWhenLoadingComplete.Count; i++)
						stateManager.Set(setWhenLoadingComplete[i], false);
					return;
			}
		}
	}
}
