/*
 * Tracks a loading phase and runs queued SyncInitializationBehaviours one at a time. Requests made
 * while Unloaded are held back until the first sceneLoaded event. That event waits
 * delayAfterSceneChange realtime seconds, sets Ready and starts the held requests. LoadChecker
 * then loops forever, reporting Loading while work remains and Loaded otherwise. Each state change
 * calls SetChanged.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines;
using CustomCoroutines = ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALVETIA.GameSDK
{
	public class LoadingManager : InitializationBehaviour
	{
		public enum LoadingState
		{
			Unloaded,
			Loading,
			Loaded,
			Ready,
		}

		[SerializeField]
		private bool debugLog;
		private LoadingState _state;
		public LoadingState State
		{
			get
			{
				return _state;
			}
			// Repeated values are ignored, so the per-frame Loaded assignment logs and calls
			// SetChanged only once.
			private set
			{
				if(value == _state)
					return;
				_state = value;
				if(debugLog)
				{
					Debug.Log("[LoadingManager] Setting state to " + StringHelper.Quoted(value), this);
				}
				SetChanged();
			}
		}

		public float delayAfterSceneChange = 0.5f;

		private List<SyncInitializationBehaviour> toStartWhenReady = new List<SyncInitializationBehaviour>();
		private List<SyncInitializationBehaviour> toLoad = new List<SyncInitializationBehaviour>();

		protected override IEnumerable AwakeEx()
		{
			yield return base.AwakeEx();
			SceneManager.sceneLoaded += SceneManager_sceneLoaded;	
		}

		protected override void OnDestroyEx()
		{
			SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
		}

		private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
		{
			// Unsubscribing here means only the first scene load starts LoadChecker.
			SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
			StartCoroutine(LoadChecker());
		}

		public void StartSyncBehaviourWithLoadingScreen(SyncInitializationBehaviour toWaitFor)
		{
			if(State == LoadingState.Unloaded)
			{
				toStartWhenReady.Add(toWaitFor);
				return;
			}

			// Once past Unloaded, behaviours start at once and join the queue that the running
			// checker drains.
			toLoad.Add(toWaitFor);
			toWaitFor.StartSyncronization(CustomCoroutines.SyncMode.IndependentWait);
		}

		private IEnumerable LoadChecker()
		{
			if(delayAfterSceneChange != 0)
			{
				yield return new WaitForSecondsRealtime(delayAfterSceneChange);
			}

			State = LoadingState.Ready;
			for(int i = 0; i < toStartWhenReady.Count; i++)
			{
				toLoad.Add(toStartWhenReady[i]);
				toStartWhenReady[i].StartSyncronization(CustomCoroutines.SyncMode.IndependentWait);
			}
			toStartWhenReady.Clear();

			while(true)
			{
				if(toLoad.Count == 0)
				{
					State = LoadingState.Loaded;
					yield return null;
					continue;
				}

				State = LoadingState.Loading;
				// i never increments. The loop keeps waiting on the head of toLoad until the list
				// is empty, so items appended meanwhile are awaited too.
				for(int i = 0; i < toLoad.Count;)
				{
					yield return WaitForServiceSync(toLoad[0]);
					toLoad.RemoveAt(0);
				}
			}
		}
	}
}
