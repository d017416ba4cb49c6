/*
 * Base for sync behaviours that hand themselves to the LoadingManager after awake. It waits until
 * the manager service is alive, fetches it, and registers itself, so the manager decides when Sync
 * starts: queued until the first scene load, or started immediately after it.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines;
using CustomCoroutines = ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
	public abstract class LoadingManagerSyncIniBehaviour : SyncInitializationBehaviour
	{
		[Injected]
		protected LoadingManager loadingManager;

		protected abstract override IEnumerable Sync(CustomCoroutines.SyncMode mode);

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				WaitForServiceAlive<LoadingManager>()
			);

			yield return GetService(out loadingManager);
			loadingManager.StartSyncBehaviourWithLoadingScreen(this);
		}
	}
}
