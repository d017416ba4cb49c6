/*
 * A sync behaviour whose Sync finishes only once the LoadingManager reports Loaded, checking once
 * per frame.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines;
using CustomCoroutines = ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using System.Collections;

namespace ZALVETIA.GameSDK
{
	public class WaitForLoadingManager : SyncInitializationBehaviour
	{
		private LoadingManager loader;

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out loader)
			);
		}

		protected override IEnumerable Sync(CustomCoroutines.SyncMode mode)
		{
			while(loader.State != LoadingManager.LoadingState.Loaded)
				yield return null;
		}
	}
}
