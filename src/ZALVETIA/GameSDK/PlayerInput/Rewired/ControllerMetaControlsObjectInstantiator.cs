/*
 * Keeps one controls prefab instantiated under a parent and rebuilds it whenever the pointer type
 * manager reports an input-type change, player 0's last active joystick changes, or the services
 * change. Every rebuild destroys the current instance, asks RewiredControllerMetaHandler for a
 * prefab and instantiates it under the override parent or this transform. If no prefab comes back,
 * nothing is left instantiated. The pointer type manager is fetched in AwakeEx and used by the
 * enable and disable handlers to add and remove subscriptions.
 */
using ZALVETIA.Essentials;
using Rewired;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class ControllerMetaControlsObjectInstantiator : InitializationBehaviour
	{
		[SerializeField]
		private Transform instantiationParentOverride = null;
		private GameObject instance;

		/// <summary>
		/// Falls back to this component's own transform when no override is assigned in the
		/// inspector.
		/// </summary>
		private Transform InstantiationParent => instantiationParentOverride != null ? instantiationParentOverride : transform;

		[Injected]
		private PointerTypeManager pointerTypeManager = null;

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(base.AwakeEx(), GetService(out pointerTypeManager, null, false, true, false));
		}
		protected override void OnDestroyEx()
		{
			base.OnDestroyEx();
			Cleanup();
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			pointerTypeManager.OnInputTypeChanged += PointerTypeManager_OnInputTypeChanged;
			ReInput.players.GetPlayer(0).controllers.AddLastActiveControllerChangedDelegate(LastActiveControllerChanged, ControllerType.Joystick);
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			// Destruction is deferred past one yield here, while the handlers are unsubscribed
			// right away.
			Cleanup(true);
			pointerTypeManager.OnInputTypeChanged -= PointerTypeManager_OnInputTypeChanged;
			// Player 0 is only reached through ReInput when Rewired reports it is ready, so
			// removal is skipped otherwise.
			if (ReInput.isReady)
			{
				ReInput.players.GetPlayer(0).controllers.RemoveLastActiveControllerChangedDelegate(LastActiveControllerChanged, ControllerType.Joystick);
			}
		}

		private void PointerTypeManager_OnInputTypeChanged()
		{
			UpdateImmediate();
		}

		private void LastActiveControllerChanged(Player player, Controller controller)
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
			Cleanup();

			var control = RewiredControllerMetaHandler.GetControllerControlsPrefab();
			if (control == null)
			{
				return;
			}
			instance = GameObjectHelper.Instantiate(control, InstantiationParent);
		}

		/// <summary>
		/// Captures the current instance before the optional yield and destroys it only if the
		/// field still holds that same object. For example, disabling captures A and yields; if
		/// UpdateImmediate then destroys A and creates B, A no longer matches the field, so B
		/// survives.
		/// </summary>
		private async void Cleanup(bool async = false)
		{
			GameObject instanceToDestroy = instance;

			if (async) await Task.Yield();
			if (!instance.IsNull() && instanceToDestroy == instance)
			{
				GameObjectHelper.DestroyImmediate(instance);
				instance = null;
			}
		}
	}
}
