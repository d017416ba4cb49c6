/*
 * Instantiates the last prefab of a bound controller meta container, plus an optional spacer,
 * under a parent, and rebuilds both when the binding's data or the services change. Updates are
 * ignored while the component or its object is inactive; otherwise existing instances are
 * destroyed first and new ones are created only when the binding is bound and its data is valid.
 * Instances are held in PoolableReference wrappers. On disable, destruction is deferred by one
 * yield, and a CancellationTokenSource lets any later Cleanup cancel that pending pass, so
 * instances built after it was scheduled are not removed by it.
 */
using ZALVETIA.Essentials;
using Rewired;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class ControllerMetaObjectInstantiator : InitializationBehaviour
	{
		[SerializeField]
		private Transform instantiationParentOverride = null;
		[SerializeField]
		[Tooltip("optional spacing object instantiated after the controller object. ONLY IF CONTROLLERMETA IS VALID")]
		private GameObject spacerAfter = null;
		private PoolableReference<Transform> instance = new PoolableReference<Transform>();
		private PoolableReference<Transform> spacerInstance = new PoolableReference<Transform>();

		[Injected]
		private IBinding<ControllerMetaTable.ControllerMetaElementContainer> metaBinding;
		[SerializeField]
		private string metaBindingName = null;

		private CancellationTokenSource cts;

		private Transform InstantiationParent => instantiationParentOverride != null ? instantiationParentOverride : transform;

		protected override IEnumerable AwakeEx()
		{
			// metaBindingName is passed as the lookup name, so each instance can resolve a
			// different binding.
			yield return WaitAll(base.AwakeEx(), GetService(out metaBinding, metaBindingName, false, true, false));
			// Logs an error when no component on this GameObject implements the binding interface,
			// whatever GetService resolved.
			if (GetComponent<IBinding<ControllerMetaTable.ControllerMetaElementContainer>>() == null)
			{
				CSDebug.LogError("MISSING HERE", this);
			}
		}
		protected override void OnDestroyEx()
		{
			base.OnDestroyEx();
			Cleanup();
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			metaBinding.OnDataChanged += MetaBinding_OnDataChanged;
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			Cleanup(true);
			metaBinding.OnDataChanged -= MetaBinding_OnDataChanged;
		}

		private void MetaBinding_OnDataChanged(bool wasBoundBefore)
		{
			UpdateImmediate();
		}

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			UpdateImmediate();
		}

		private void UpdateImmediate()
		{
			// Data-change and service events can arrive while inactive; nothing is rebuilt or
			// destroyed then.
			if (!isActiveAndEnabled || !this.gameObject.activeInHierarchy)
			{
				return;
			}

			Cleanup();

			if(!metaBinding.IsBound || !metaBinding.Data.Valid)
			{
				return;
			}

			// Only the last element of Prefabs is instantiated.
			instance.Set(GameObjectHelper.Instantiate(metaBinding.Data.Prefabs.Last(), InstantiationParent).transform);

			if (spacerAfter != null)
			{
				spacerInstance.Set(GameObjectHelper.Instantiate(spacerAfter, InstantiationParent).transform);
			}
		}

		private async void Cleanup(bool async = false)
		{
			// Any Cleanup call cancels a deferred one still waiting, because it handles the
			// instances itself.
			if (cts != null)
			{
				cts.Cancel();
				cts = null;
			}

			if (async)
			{
				cts = new CancellationTokenSource();
				CancellationToken cancellationToken = cts.Token;
				await Task.Yield();
				// A Cleanup that ran during the yield already dealt with the instances, so this
				// deferred pass stops.
				if (cancellationToken.IsCancellationRequested) return;
			}
			var ins = instance?.Get();
			if (!ins.IsNull())
			{
				GameObjectHelper.DestroyImmediate(ins.gameObject);
				instance.Set(null);
			}
			var spins = spacerInstance?.Get();
			if (!spins.IsNull())
			{
				GameObjectHelper.DestroyImmediate(spins.gameObject);
				spacerInstance.Set(null);
			}
		}
	}
}
