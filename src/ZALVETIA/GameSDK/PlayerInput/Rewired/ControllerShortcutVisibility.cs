/*
 * Shows or hides a controller shortcut hint for an injected RewiredSelectable, based on the
 * pointer type used last and on how the selectable handles its action. The decision is made in
 * UpdateShortcutVisibility. It runs when an injected service reports a change, and in LateUpdate
 * when the active focus stack changed, when forced every frame, or when the selectable's
 * Performable flag flips while the current pointer type is enabled. Focus stack changes only mark
 * the component dirty, so several changes in one frame lead to a single update.
 */
using System.Collections;
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class ControllerShortcutVisibility : Essentials.Visibility
	{
		/// <summary>
		/// When true, LateUpdate recomputes visibility every frame and skips the Performable
		/// polling below.
		/// </summary>
		[SerializeField]
		bool forceUpdateEachFrame;
		/// <summary>
		/// Enables both the focus stack subscription and the requirement that the selectable is
		/// Performable.
		/// </summary>
		[SerializeField]
		bool checkInteractability = true;
		/// <summary>
		/// Each of these flags allows the hint for one pointer type; the hint is only shown when
		/// the flag for the last used pointer type is set.
		/// </summary>
		[SerializeField]
		bool keyboard_mouse;
		[SerializeField]
		bool joystick = true;
		[SerializeField]
		bool touch;
		[SerializeField]
		bool xr;
		
		int enabledFrame = -1;
		
		/// <summary>
		/// Performable as seen in the last polled LateUpdate, used to detect a flip between frames.
		/// </summary>
		bool wasInteractable;
		
		[Injected]
		PointerTypeManager pointerTypeManager;
		[Injected]
		RewiredSelectable rewiredSelectable;
		
		protected override IEnumerable AwakeEx()
		{
			// Waits for the base initialization and both services together, so OnServiceChanged
			// can read them.
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
				GetService(out pointerTypeManager, null, false, true, true), 
				GetService(out rewiredSelectable));
		}
		
		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			
			enabledFrame = Time.frameCount;
			
			if(checkInteractability)
			{
				// Paired with the unsubscription in OnDisableEx under the same flag.
				InputFocusStack.ActiveFocusStackChanged += InputFocusStack_Changed;
			}
		}
		
		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			
			if (checkInteractability)
			{
				InputFocusStack.ActiveFocusStackChanged -= InputFocusStack_Changed;
			}
		}

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();

			UpdateShortcutVisibility();
		}

		bool dirty;
		private void InputFocusStack_Changed(InputFocusStack obj)
		{
			// Only marks the state; the recompute happens in the next LateUpdate, after the new
			// stack is fully set.
			dirty = true;
		}

		private void LateUpdate()
		{
			if (forceUpdateEachFrame || dirty)
			{
				dirty = false;
				UpdateShortcutVisibility();
			} else
			{
				if (!checkInteractability ||
				    pointerTypeManager == null ||
				    rewiredSelectable == null)
				{
					return;
				}

				// setFor is true when the current pointer type is not allowed. The hint then stays
				// hidden whatever Performable is, so polling stops. Example: last pointer MOUSE
				// with keyboard_mouse false gives setFor true and an early return.
				bool setFor = false;
				switch (pointerTypeManager.LastPointerType)
				{
					case PointerTypeManager.PointerType.CONTROLLER:
						setFor = !joystick;
						break;
					case PointerTypeManager.PointerType.MOUSE:
						setFor = !keyboard_mouse;
						break;
					case PointerTypeManager.PointerType.XR:
						setFor = !xr;
						break;
					default:
						setFor = !touch;
						break;
				}

				if (setFor)
				{
					return;
				}
				
				// wasInteractable is not updated while the pointer type is disallowed, so a flip
				// during that time is caught on the first frame after switching back.
				if (rewiredSelectable.Performable != wasInteractable)
				{
					UpdateShortcutVisibility();
				}
				wasInteractable = rewiredSelectable.Performable;
			}
		}

		void UpdateShortcutVisibility()
		{
			bool show = true;
			bool willBeVisible;
			switch (pointerTypeManager.LastPointerType)
			{
				case PointerTypeManager.PointerType.CONTROLLER:
					willBeVisible = joystick;
					break;
				case PointerTypeManager.PointerType.MOUSE:
					willBeVisible = keyboard_mouse;
					break;
				case PointerTypeManager.PointerType.XR:
					willBeVisible = xr;
					break;
				default:
					willBeVisible = touch;
					break;
			}
			// The hint needs all of these: an allowed pointer type, a selectable that handles
			// ListenOnAction or DummyAction, and Performable if checkInteractability is set.
			// Example: CONTROLLER with joystick true and ListenOnAction, but Performable false,
			// hides the hint.
			show &= willBeVisible;
			show &= (rewiredSelectable != null);
			// A null rewiredSelectable is not dereferenced here because show is already
			// false.
			show = show && (rewiredSelectable.Handling.HasFlag(RewiredSelectable.HandlingEnum.ListenOnAction) ||
			        rewiredSelectable.Handling.HasFlag(RewiredSelectable.HandlingEnum.DummyAction));

			if (checkInteractability)
			{
				show = show && rewiredSelectable.Performable;
			}

			SetVisible(show);
		}
	}
}
