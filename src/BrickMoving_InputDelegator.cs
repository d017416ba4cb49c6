/*
 * Turns Rewired mouse, pad and touch input into drag events for the selected brick. It is
 * registered only while a valid brick is selected. While registered, it listens to the grab and
 * cancel actions, and in Update it raises AxisActive changes and screen-space AxisUpdate deltas,
 * each paired with the modifier state. Mouse and touch count as down only on frames where the grab
 * action reported held; a pad counts as active on every frame. Cancelling, from the cancel action,
 * a listed layer-state transition or the public Cancel, raises CancelMovement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using Rewired;
using UnityEngine;

public class BrickMoving_InputDelegator : AInputDelegator_Rewired, ILayerStateCallbackOrder, IElementManipulator
{
	[Injected]
	private IBinding<bool> modifierBinding;

	[SerializeField]
	private string modifierBindingName;

	[Injected]
	private RootBinding<BrickHandlerMeta> selectedBrickMetaBinding;

	[SerializeField]
	private string selectedBrickMetaBindingName = "SelectedBrickMeta";

	[Injected]
	private RootBinding<BrickHandlerMeta> highlightedBrickMetaBinding;

	[SerializeField]
	private string highlightedBrickMetaBindingName = "HighlightedBrickMeta";

	[SerializeField]
	private string grabAction = "GrabBrick";

	[SerializeField]
	private string cursorXAction = "CursorHorizontal";

	[SerializeField]
	private string cursorYAction = "CursorVertical";

	[SerializeField]
	private string cancelMoveAction = "Cancel";

	[SerializeField]
	private string moveBrickActionForInputLock = "MoveBrick";

	private bool _axisActive;

	[Injected]
	private PointerTypeManager pointerTypeManager;

	[Injected]
	private CursorPositionSnapper cursorPositionSnapper;

	[Injected]
	private StateManager stateManager;

	/// <summary>
	/// Frame number of the latest held report for grab, or -1; Update treats the pointer as down
	/// only when this equals the current frame.
	/// </summary>
	private int pointerHeldDownFrame = -1;

	/// <summary>
	/// Previous snapped cursor position, from which the mouse delta is taken.
	/// </summary>
	private Vector2 lastCursorPosition_SS = Vector2.zero;

	/// <summary>
	/// Set when a touch begins over a brick other than the selected one; cleared on release or
	/// unregister.
	/// </summary>
	private bool moveLockedUntilPointerUp;

	[SerializeField]
	private List<LayerStateTransition> cancelMovementTransitions = new List<LayerStateTransition>
	{
		LayerStateTransition.FromSpecificToAnyBut(new LayerState("Diorama", "ConstructionSpot"))
	};

	public event Action<bool, bool> AxisActiveChanged;

	/// <summary>
	/// Raised right after AxisActiveChanged with the same arguments, as a later slot for listeners.
	/// </summary>
	public event Action<bool, bool> AxisActiveChangedLate;

	public event Action<Vector2, bool> AxisUpdate;

	public event Action CancelMovement;

	public string ManipulatorIdentifier => "BrickMoving_InputDelegator";

	public bool IsManipulating => AxisActive;

	/// <summary>
	/// Unlike _Cancel, this leaves the selection and AxisActive untouched and does nothing when no
	/// drag is active.
	/// </summary>
	public void Cancel()
	{
		if (IsManipulating)
		{
			this.CancelMovement?.Invoke();
		}
	}

	/// <summary>
	/// The move action must be enabled. After that, a pad may always move and a drag already in
	/// progress may continue; otherwise moving is allowed only while the element manipulation lock
	/// is free.
	/// </summary>
	private bool MayMove
	{
		get
		{
			if (!SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled(moveBrickActionForInputLock))
			{
				return false;
			}
			if (pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Pad)
			{
				return true;
			}
			if (AxisActive)
			{
				return true;
			}
			return !ElementManipulationLock.IsLocked;
		}
	}

	public bool AxisActive
	{
		get
		{
			return _axisActive;
		}
		set
		{
			// Events fire only on a real change, and both carry the modifier state as the second
			// argument.
			if (_axisActive != value)
			{
				_axisActive = value;
				this.AxisActiveChanged?.Invoke(value, modifierBinding.Data);
				this.AxisActiveChangedLate?.Invoke(value, modifierBinding.Data);
			}
		}
	}

	public int LayerStateCallbackOrder => -4;

	/// <summary>
	/// While true, switching the selection to a valid brick keeps the current registration; an
	/// invalid selection still unregisters.
	/// </summary>
	public bool ChangeLock { get; set; }

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out highlightedBrickMetaBinding, highlightedBrickMetaBindingName), GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName), GetService(out modifierBinding, modifierBindingName), GetService(out stateManager), GetService(out cursorPositionSnapper));
		pointerTypeManager = SingletonInitializationBehaviour<PointerTypeManager>.instance;
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		StateManager.AddListener(StateManager_LayerStateChanged, cancelMovementTransitions.Select((LayerStateTransition x) => x.Layer), stateManager);
		selectedBrickMetaBinding.DataChanged += SelectedBrickMetaBinding_DataChanged;
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		StateManager.RemoveListener(StateManager_LayerStateChanged);
		selectedBrickMetaBinding.DataChanged -= SelectedBrickMetaBinding_DataChanged;
	}

	private void SelectedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
	{
		// Unlocked change to a valid brick: unregister, then register, which resets pointer state.
		// Unlocked or locked change to an invalid brick: unregister only. Locked change to a valid
		// brick: no change.
		if (!ChangeLock || !after.Valid)
		{
			UnRegister();
		}
		if (!ChangeLock && after.Valid)
		{
			Register();
		}
	}

	public void _PointerUp(InputActionEventData a)
	{
		moveLockedUntilPointerUp = false;
	}

	public void _PointerDown(InputActionEventData a)
	{
		// Fires on every held frame, so the recorded frame stays current for as long as the grab
		// is held and moving is allowed.
		if (MayMove)
		{
			pointerHeldDownFrame = Time.frameCount;
		}
	}

	protected override void _Register()
	{
		base._Register();
		ElementManipulationLock.RegisterManipulator(this);
		Player.AddInputEventDelegate(_Cancel, UpdateLoopType.Update, InputActionEventType.ButtonJustPressedForTime, cancelMoveAction, 0.001f);
		Player.AddInputEventDelegate(_PointerDown, UpdateLoopType.Update, InputActionEventType.ButtonPressedForTime, grabAction, 0.001f);
		Player.AddInputEventDelegate(_PointerUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, grabAction);
		// Marks the pointer as down for this frame right away, if moving is allowed, without
		// waiting for the held event.
		_PointerDown(default(InputActionEventData));
	}

	protected override void _UnRegister()
	{
		base._UnRegister();
		ElementManipulationLock.UnRegisterManipulator(this);
		Player.RemoveInputEventDelegate(_Cancel, UpdateLoopType.Update, InputActionEventType.ButtonJustPressedForTime, cancelMoveAction);
		Player.RemoveInputEventDelegate(_PointerDown, UpdateLoopType.Update, InputActionEventType.ButtonPressedForTime, grabAction);
		Player.RemoveInputEventDelegate(_PointerUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, grabAction);
		pointerHeldDownFrame = -1;
		moveLockedUntilPointerUp = false;
		// An active drag is cancelled on unregister, except with a pad, where AxisActive is always
		// on.
		if (AxisActive && SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType != PointerTypeManager.PointerType.Pad)
		{
			this.CancelMovement?.Invoke();
		}
		// Raises AxisActiveChanged(false) if a drag was active, then sends a zero delta while
		// Rewired is ready.
		AxisActive = false;
		if (ReInput.isReady)
		{
			this.AxisUpdate?.Invoke(default(Vector2), modifierBinding.Data);
		}
	}

	private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
	{
		// Only the configured transitions cancel a drag; any other state change is ignored.
		if (cancelMovementTransitions.Any((LayerStateTransition x) => x == transition))
		{
			_Cancel(default(InputActionEventData));
		}
	}

	private void _Cancel(InputActionEventData obj)
	{
		if (base.IsRegistered)
		{
			this.CancelMovement?.Invoke();
			// Clearing the selection also reaches SelectedBrickMetaBinding_DataChanged before
			// AxisActive is reset.
			selectedBrickMetaBinding.SetImmediate(default(BrickHandlerMeta));
			AxisActive = false;
		}
	}

	private void Update()
	{
		if (!base.IsRegistered)
		{
			return;
		}
		Vector2 delta = Vector2.zero;
		switch (pointerTypeManager.LastPointerType)
		{
		case PointerTypeManager.PointerType.Mouse:
			// A missed held report ends the drag in the same frame.
			if (pointerHeldDownFrame != Time.frameCount)
			{
				AxisActive = false;
				return;
			}
			if (!AxisActive)
			{
				// The first held frame only records the cursor and sends no delta, so the drag
				// does not jump.
				AxisActive = true;
				lastCursorPosition_SS = cursorPositionSnapper.SnappedCursorPosition_SS;
				return;
			}
			else
			{
				Vector2 snappedCursorPosition_SS = cursorPositionSnapper.SnappedCursorPosition_SS;
				// Last position (100,50) and now (110,45) give a delta of (10,-5).
				delta = snappedCursorPosition_SS - lastCursorPosition_SS;
				lastCursorPosition_SS = snappedCursorPosition_SS;
			}
			break;
		case PointerTypeManager.PointerType.Pad:
			// A pad has no press gating; its stick axes are the delta.
			AxisActive = true;
			delta = Player.GetAxis2D(cursorXAction, cursorYAction);
			break;
		case PointerTypeManager.PointerType.Touch:
			if (pointerHeldDownFrame != Time.frameCount || moveLockedUntilPointerUp)
			{
				AxisActive = false;
				return;
			}
			// A touch that starts on a brick other than the selected one blocks moving until the
			// finger lifts.
			if (!AxisActive && highlightedBrickMetaBinding.Data.Brick != selectedBrickMetaBinding.Data.Brick)
			{
				moveLockedUntilPointerUp = true;
				return;
			}
			AxisActive = true;
			delta = Player.GetAxis2D(cursorXAction, cursorYAction);
			break;
		}
		// Sent every registered frame that gets here, even with a zero pad delta.
		this.AxisUpdate?.Invoke(delta, modifierBinding.Data);
	}
}
