/*
 * Coordinates brick dragging and jumping by listening to the moving delegator, the jump delegator,
 * the rotator and the translator, and passing the actual moves to the translator. The Moving flag
 * opens an undo group and publishes the selected brick as manipulated while a translation runs,
 * then closes both when it ends. BuildDown and CloningActive live in shared bindings, so other
 * components read the same flags. A drag that starts with the modifier held may clone the selected
 * brick, lift the clone one step up and drag it instead; a failed start or lift removes the clone
 * again. Handlers are attached in OnEnableEx and detached in OnDisableEx.
 */
using System.Collections;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using ZALVETIA.Undo;
using UnityEngine;
using TelroDex.Grid;

public class BrickMover : InitializationBehaviour
{
	[SerializeField]
	private string selectedBrickMetaBindingName = "SelectedBrickMeta";

	[SerializeField]
	private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

	[Injected]
	private BrickMoving_InputDelegator brickMoving_InputDelegator;

	[Injected]
	private BrickJump_InputDelegator brickUpDown_InputDelegator;

	[Injected]
	private BrickRotator rotator;

	[Injected]
	private BrickTranslator2 brickTranslator;

	[Injected]
	private RootBinding<BrickHandlerMeta> selectedBrickMetaBinding;

	[Injected]
	private RootBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;

	[Injected]
	private RootBinding<bool> buildDownBinding;

	[SerializeField]
	private string buildDownBindingName;

	[Injected]
	private RootBinding<bool> axisWasLockedOnDownBinding;

	[SerializeField]
	private string axisWasLockedOnDownBindingName;

	[Injected]
	private IBinding<bool> modifierBinding;

	[SerializeField]
	private string modifierBindingName;

	private bool _moving;

	/// <summary>
	/// Holds the clone only while it is being dragged, so a cancel can destroy it; it is cleared
	/// when the drag ends, which leaves the placed clone in the world.
	/// </summary>
	private Brick movedClonedBrick;

	private Vector3Int clonedBrickStartPosition;

	/// <summary>
	/// Running sum of screen deltas since the press; on touch a drag starts only once its length
	/// reaches the tolerance.
	/// </summary>
	private Vector2 accumulatedMoveOffsetForTolerance;

	/// <summary>
	/// Taken when Moving turns true and given back when it turns false.
	/// </summary>
	private ChangeHistory.UndoGroupHandle undoHandle;

	public bool Moving
	{
		get
		{
			return _moving;
		}
		// Only real transitions act, so each move takes and returns exactly one handle; setting
		// true twice does not take a second one.
		private set
		{
			if (_moving != value)
			{
				_moving = value;
				if (value)
				{
					// The selected brick's meta is mirrored as manipulated for as long as the move
					// lasts.
					manipulatedBrickMetaBinding.SetImmediate(selectedBrickMetaBinding.Data);
					undoHandle = ChangeHistory.GetUndoGroupHandle();
				}
				else
				{
					manipulatedBrickMetaBinding.SetImmediate(default(BrickHandlerMeta));
					ChangeHistory.ReturnUndoGroupHandle(undoHandle);
				}
			}
		}
	}

	/// <summary>
	/// Backed by the binding named axisWasLockedOnDownBindingName, so the flag is shared and set
	/// with SetImmediate.
	/// </summary>
	private bool CloningActive
	{
		get
		{
			return axisWasLockedOnDownBinding.Data;
		}
		set
		{
			axisWasLockedOnDownBinding.SetImmediate(value);
		}
	}

	private bool BuildDown
	{
		get
		{
			return buildDownBinding.Data;
		}
		set
		{
			buildDownBinding.SetImmediate(value);
		}
	}

	protected override IEnumerable AwakeEx()
	{
		// Resolves all bindings and collaborators before any handler can run; a missing modifier
		// binding is logged as an error.
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out axisWasLockedOnDownBinding, axisWasLockedOnDownBindingName), GetService(out modifierBinding, modifierBindingName, logErrorWhenNotFound: true), GetService(out buildDownBinding, buildDownBindingName), GetService(out brickTranslator), GetService(out rotator), GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName), GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName), GetService(out brickMoving_InputDelegator), GetService(out brickUpDown_InputDelegator));
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		brickMoving_InputDelegator.CancelMovement += BrickMoving_InputDelegator_CancelMovement;
		brickMoving_InputDelegator.AxisActiveChanged += BrickMoving_InputDelegator_AxisActiveChanged;
		brickMoving_InputDelegator.AxisUpdate += BrickMoving_InputDelegator_AxisUpdate;
		brickUpDown_InputDelegator.MoveBrickInWorldDirection += BrickUpDown_InputDelegator_MoveBrickInWorldDir;
		rotator.BricksRotated += Rotator_BricksRotated;
		brickTranslator.TranslateStarted += BrickTranslator_TranslateStarted;
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		brickMoving_InputDelegator.CancelMovement -= BrickMoving_InputDelegator_CancelMovement;
		brickMoving_InputDelegator.AxisActiveChanged -= BrickMoving_InputDelegator_AxisActiveChanged;
		brickMoving_InputDelegator.AxisUpdate -= BrickMoving_InputDelegator_AxisUpdate;
		brickUpDown_InputDelegator.MoveBrickInWorldDirection -= BrickUpDown_InputDelegator_MoveBrickInWorldDir;
		rotator.BricksRotated -= Rotator_BricksRotated;
		brickTranslator.TranslateStarted -= BrickTranslator_TranslateStarted;
	}

	/// <summary>
	/// Also fires for translations this class began itself; that is harmless, because the Moving
	/// setter ignores repeated true values.
	/// </summary>
	private void BrickTranslator_TranslateStarted(System.Collections.Generic.IEnumerable<Brick> obj)
	{
		Moving = true;
		BuildDown = true;
	}

	/// <summary>
	/// When the modifier changes, cloning stays on only if it was already on and the modifier is
	/// still held: releasing the modifier turns cloning off, and pressing it never turns cloning
	/// on.
	/// </summary>
	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		if (base.HasChanged(modifierBinding))
		{
			CloningActive = (CloningActive && modifierBinding.Data);
		}
	}

	/// <summary>
	/// A rotation turns off any pending clone, so the next drag moves the original brick.
	/// </summary>
	private void Rotator_BricksRotated(System.Collections.Generic.IEnumerable<Brick> a)
	{
		CloningActive = false;
	}

	/// <summary>
	/// After the translator is cancelled, a clone made for this drag is destroyed rather than left
	/// at its start spot.
	/// </summary>
	private void BrickMoving_InputDelegator_CancelMovement()
	{
		brickTranslator.Cancel();
		if (movedClonedBrick != null)
		{
			BrickInstantiator.TryDestroyBrickOfSpot(movedClonedBrick.ConstructionSpot, movedClonedBrick, sandboxBrick: false);
			movedClonedBrick = null;
		}
	}

	/// <summary>
	/// On release, cloning and BuildDown are turned off, and a running translation is ended with
	/// the lock flag. Moving false returns the undo handle. The clone reference is dropped so a
	/// later cancel cannot destroy the placed clone.
	/// </summary>
	private void BrickMoving_InputDelegator_AxisActiveChanged(bool active, bool yAxisLocked)
	{
		if (!active)
		{
			CloningActive = false;
			BuildDown = false;
			if (Moving)
			{
				brickTranslator.EndTranslate(yAxisLocked);
				Moving = false;
				movedClonedBrick = null;
			}
		}
		else
		{
			// yAxisLocked carries the modifier state here. Cloning is armed only when it is held,
			// the Clone action is enabled and a valid selected brick is cloneable; the clone out
			// value is discarded.
			CloningActive = (yAxisLocked && SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled("Clone") && selectedBrickMetaBinding.IsBound && selectedBrickMetaBinding.Data.Valid && selectedBrickMetaBinding.Data.Brick.IsCloneable(out var _));
			accumulatedMoveOffsetForTolerance = default(Vector2);
		}
		// On release this repeats the false set above; on press it turns BuildDown on.
		BuildDown = active;
	}

	/// <summary>
	/// Wraps the bool version so it fits the event's void signature.
	/// </summary>
	private void BrickUpDown_InputDelegator_MoveBrickInWorldDir(Vector3Int jumpDirection, bool stepped)
	{
		_BrickUpDown_InputDelegator_MoveBrickInWorldDir(jumpDirection, stepped);
	}

	/// <summary>
	/// Returns whether the jump moved a brick; AxisUpdate also calls it to lift a fresh clone one
	/// step.
	/// </summary>
	private bool _BrickUpDown_InputDelegator_MoveBrickInWorldDir(Vector3Int jumpDirection, bool stepped)
	{
		CloningActive = false;
		// With the button held but no translation running, a jump starts one with a default
		// command, so the step becomes part of the drag.
		if (BuildDown && !Moving)
		{
			Moving = brickTranslator.BeginTranslate(selectedBrickMetaBinding.Data, default(SaveCurrentConstructionSpotStateCommand));
		}
		// When no translation is running, the brick moves on its own. The spot state is captured
		// before the move, unless history is locked, and recorded only after the move succeeds.
		if (!Moving)
		{
			Brick brick = selectedBrickMetaBinding.Data.Brick;
			if (brick == null)
			{
				return false;
			}
			IChangeHistoryCommand changeHistoryCommand = null;
			if (!ChangeHistory.IsLocked)
			{
				changeHistoryCommand = SaveCurrentConstructionSpotStateCommand.CreateFromCurrentSpotState(brick.ConstructionSpot);
			}
			if (brickTranslator.MoveOrTeleportSelectedBricks(jumpDirection, stepped, brick.Yield()))
			{
				if (changeHistoryCommand != null)
				{
					ChangeHistory.PerformCommand(changeHistoryCommand);
				}
				return true;
			}
		}
		else
		{
			// No separate command is recorded here, because the move is already inside the undo
			// group opened by Moving.
			Brick translatedBrick = brickTranslator.Meta.Brick;
			if (brickTranslator.MoveOrTeleportSelectedBricks(jumpDirection, stepped, translatedBrick.Yield()))
			{
				return true;
			}
		}
		return false;
	}

	private void BrickMoving_InputDelegator_AxisUpdate(Vector2 delta_SS, bool yAxisLocked)
	{
		// Deltas are ignored while the button is up or when they are zero.
		if (!BuildDown || delta_SS == default(Vector2))
		{
			return;
		}
		if (!Moving)
		{
			if (SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType == PointerTypeManager.PointerType.Touch)
			{
				// With a tolerance of 20 pixels, deltas (8,0) and (8,0) sum to 16 and return; a
				// third (8,0) makes 24, and the drag starts.
				float screenOffsetTolerance = PointerTypeManager.GetScreenOffsetTolerance(Config_Lego.MoveTolerance_TouchCm, Config_Lego.MoveTolerance_PercentScreenWidth, Config_Lego.MinMoveTolerance_Pixels);
				accumulatedMoveOffsetForTolerance += delta_SS;
				if (accumulatedMoveOffsetForTolerance.magnitude < screenOffsetTolerance)
				{
					return;
				}
			}
			movedClonedBrick = null;
			SaveCurrentConstructionSpotStateCommand saveCurrentConstructionSpotStateCommand = default(SaveCurrentConstructionSpotStateCommand);
			// Cloning needs both the armed flag and the lock flag of this update; the & evaluates
			// both sides.
			if (CloningActive & yAxisLocked)
			{
				Brick brick = selectedBrickMetaBinding.Data.Brick;
				// The spot state is captured before the clone exists and is passed to
				// BeginTranslate below.
				saveCurrentConstructionSpotStateCommand = (SaveCurrentConstructionSpotStateCommand)SaveCurrentConstructionSpotStateCommand.CreateFromCurrentSpotState(brick.ConstructionSpot);
				if (brick.IsCloneable(out var cloneOut, createCloneIfSandbox: true))
				{
					BrickHandlerMeta data = selectedBrickMetaBinding.Data;
					// The clone is placed exactly on the original, and its visual interpolation is
					// skipped so it does not animate in from elsewhere.
					cloneOut.ConstructionSpotSpacePosition = brick.ConstructionSpotSpacePosition;
					cloneOut.ConstructionSpotSpaceRotation = brick.ConstructionSpotSpaceRotation;
					cloneOut.GetComponentInChildren<VisualTransformInterpolator>().SkipTranformInterpolation();
					data.Brick = cloneOut;
					movedClonedBrick = cloneOut;
					clonedBrickStartPosition = cloneOut.ConstructionSpotSpacePosition;
					// With ChangeLock set, the moving delegator neither unregisters nor
					// re-registers when the selection switches to the valid clone, so the press in
					// progress carries over.
					brickMoving_InputDelegator.ChangeLock = true;
					selectedBrickMetaBinding.SetImmediate(data);
					brickMoving_InputDelegator.ChangeLock = false;
					Moving = brickTranslator.BeginTranslate(selectedBrickMetaBinding.Data, saveCurrentConstructionSpotStateCommand);
					BuildDown = Moving;
					// If the clone cannot be translated, it is destroyed at once and the drag does
					// not start.
					if (!Moving)
					{
						BrickInstantiator.TryDestroyBrickOfSpot(movedClonedBrick.ConstructionSpot, movedClonedBrick, sandboxBrick: false);
						movedClonedBrick = null;
						return;
					}
					// The clone is lifted one step up. If that fails, the translation is
					// cancelled, the clone is removed, an error is shown on the original brick,
					// and BuildDown is cleared so later deltas are ignored.
					if (!_BrickUpDown_InputDelegator_MoveBrickInWorldDir(Vector3Int.up, stepped: true))
					{
						brickTranslator.Cancel();
						SingletonInitializationBehaviour<BrickBuilder>.instance.RemoveBuildingBrick(movedClonedBrick);
						SingletonInitializationBehaviour<BrickErrorHandler>.instance.ShowBrickError(brick);
						BuildDown = false;
					}
					else
					{
						CloningActive = false;
					}
					return;
				}
				CloningActive = false;
			}
			// Plain drag of the selected brick. BuildDown follows success, so a failed start
			// ignores further deltas until the next press.
			Moving = brickTranslator.BeginTranslate(selectedBrickMetaBinding.Data, saveCurrentConstructionSpotStateCommand);
			BuildDown = Moving;
		}
		else
		{
			// While moving, the translator takes its own update step and receives only the lock
			// flag, not the delta.
			brickTranslator.TranslateBrick(yAxisLocked);
		}
	}
}
