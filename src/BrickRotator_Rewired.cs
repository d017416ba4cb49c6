/*
 * Rotates the selected brick clockwise, or counterclockwise while the modifier binding is true, on
 * a short press and release of "RotateBrick" or "RotateBrick2", and also when called directly from
 * a UI button. On press, CacheBrick saves the selected brick meta and the cursor position. Update
 * drops that saved meta once the brick has been dragged more than 0.1 world units. On release,
 * RotateBrick checks against the saved values and always clears them afterwards. Selection changes
 * record their frame and whether the same brick was chosen again at the same XZ position, and this
 * gates rotation through input while the pointer type is gamepad.
 */
using System.Collections;
using System.Linq;
using TelroDex;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using Rewired;
using UnityEngine;
using TelroDex.Grid;

public class BrickRotator_Rewired : AInputDelegator_Rewired
{
    [Injected] IBinding<bool> modifierBinding;
    [SerializeField] string modifierBindingName;
    [SerializeField] string selectedBrickMetaBindingName = "SelectedBrickMeta";
    /// <summary>
    /// Holds the frame in which a different brick, or a first brick, became selected. CacheBrick
    /// ignores the selection in that frame.
    /// </summary>
    int brickSelectionChangedFrameCnt = -1;

    [Injected] IBinding<BrickHandlerMeta> selectedBrickMetaBinding;
    [Injected] BrickRotator brickRotator;

    /// <summary>
    /// Holds the selection captured at press time. It is reset to default after a drag, after each
    /// rotation attempt and on registration.
    /// </summary>
    BrickHandlerMeta pointerDownMeta;
    Vector2 pointerDownScreenPosition;
    /// <summary>
    /// Keeps the previous selection so the next change can be compared with it.
    /// </summary>
    BrickHandlerMeta lastBrickSelectedMeta;
    bool mayRotateOnTouchTap;


    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out modifierBinding, modifierBindingName, logErrorWhenNotFound: false),
            GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName, logErrorWhenNotFound: false),
            GetService(out brickRotator)
            );
    }


    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        PointerTypeManager.instance.OnInputTypeChanged += Instance_OnInputTypeChanged;
        selectedBrickMetaBinding.DataChanged += SelectedBrickMetaBinding_DataChanged;
        Register();
    }


    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        // Unsubscribes only while the singleton still exists.
        if (PointerTypeManager.DoesSingletonInstanceExist())
        {
            PointerTypeManager.instance.OnInputTypeChanged -= Instance_OnInputTypeChanged;         
        }

        selectedBrickMetaBinding.DataChanged -= SelectedBrickMetaBinding_DataChanged;
        // Clearing these keeps a stale selection from counting as a repeat tap after the component
        // is enabled again.
        lastBrickSelectedMeta = default(BrickHandlerMeta);
        mayRotateOnTouchTap = false;
    }


    void SelectedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
    {
        // Updates to the same brick, such as a change of position, do not count as a new
        // selection.
        if (!before.Valid ||
            before.Brick != after.Brick)
        {
            brickSelectionChangedFrameCnt = Time.frameCount;
        }

        // Two successive selections of the same brick at the same XZ position allow rotation.
        // Selecting it at a new position resets the flag to false.
        mayRotateOnTouchTap = SameBrickTapPosition(lastBrickSelectedMeta, after);
        lastBrickSelectedMeta = after;
    }


    bool SameBrickTapPosition(BrickHandlerMeta a, BrickHandlerMeta b)
    {
        return a.Valid &&
               b.Valid &&
               a.Brick == b.Brick &&
               a.AlignedManipulationPosition_LS.XZ() == b.AlignedManipulationPosition_LS.XZ();
    }


    void Instance_OnInputTypeChanged()
    {
        if (!IsRegistered) { return; }
        UnRegister();
        Register();
    }


    protected override void _Register()
    {
        base._Register();
        Player.AddInputEventDelegate(CacheBrick, 0, InputActionEventType.ButtonJustPressed, "RotateBrick");
        Player.AddInputEventDelegate(CacheBrick, 0, InputActionEventType.ButtonJustPressed, "RotateBrick2");
        // The timed-release arguments 0.01f and 0.5f limit rotation to short presses, while the
        // press handlers above capture the state at the moment of the press.
        Player.AddInputEventDelegate(RotateBrick, UpdateLoopType.Update, InputActionEventType.ButtonPressedForTimeJustReleased, "RotateBrick", new object[] { 0.01f, 0.5f });
        Player.AddInputEventDelegate(RotateBrick, UpdateLoopType.Update, InputActionEventType.ButtonPressedForTimeJustReleased, "RotateBrick2", new object[] { 0.01f, 0.5f });
        pointerDownMeta = default(BrickHandlerMeta);
    }


    protected override void _UnRegister()
    {
        base._UnRegister();
        Player.RemoveInputEventDelegate(CacheBrick, 0, "RotateBrick");
        Player.RemoveInputEventDelegate(CacheBrick, 0, "RotateBrick2");
        Player.RemoveInputEventDelegate(RotateBrick, 0, "RotateBrick");
        Player.RemoveInputEventDelegate(RotateBrick, 0, "RotateBrick2");
    }


    void CacheBrick(InputActionEventData obj)
    {
        // In the frame where the selection changes, the saved value is default and therefore
        // invalid, so that press cannot rotate the brick.
        pointerDownMeta = brickSelectionChangedFrameCnt < Time.frameCount ? selectedBrickMetaBinding.Data : default;
        pointerDownScreenPosition = CursorPosition.instance.CursorPosition_SS;
    }


    void Update()
    {
        if (!pointerDownMeta.Valid) { return; }
        var current = selectedBrickMetaBinding.Data;
        if (!current.Valid) { return; }

        var originalDelta = (current.CurrentAlignedManipulationPosition_WS - current.InitialAlignedManipulationPosition_WS)
            .magnitude;
        // Dragging the selected brick more than 0.1 world units since manipulation began cancels
        // the pending press.
        if (originalDelta > 0.1f) { pointerDownMeta = default; }
    }


    public void RotateBrick(InputActionEventData obj)
    {
        try
        {
            // For non-mouse pointers, rotation is blocked while a MouseOverUIManipulator holds the
            // lock. The mouse is not blocked by this check.
            if (PointerTypeManager.instance.LastPointerType != PointerTypeManager.PointerType.Mouse &&
                ElementManipulationLock.IsLocked &&
                ElementManipulationLock.LockedBy.Any(x => x is MouseOverUIManipulator))
            {
                return;
            }

            // A call with no input sources, such as the UI button's default event, counts as a
            // button call and skips the press checks below.
            var isButtonCall = obj.GetCurrentInputSources() == null;
            var selectedBrick = selectedBrickMetaBinding.Data;
            var mayRotate = selectedBrick.Valid;
            if (PointerTypeManager.instance.LastPointerType == PointerTypeManager.PointerType.Gamepad && isButtonCall == false)
            {
                // With a gamepad pointer, real input also requires mayRotateOnTouchTap.
                mayRotate &= mayRotateOnTouchTap;
            }

            if (!mayRotate) { return; }
            
            var isTouchHover = isButtonCall == false && PointerTypeManager.instance.LastPointerType == PointerTypeManager.PointerType.Gamepad;

            // regardless of the current mouse over, we can only rotate the selected brick if:
            // the down click and up click were on the same brick.
            // OR
            // if the input was from a gamepad
            if ((!isButtonCall &&
                 obj.GetCurrentInputSources().Any(x => x.controllerType == ControllerType.Mouse)) ||
                isTouchHover)
            {
                // The selection must still equal the value saved on press, so the press and
                // release were on the same brick.
                if (selectedBrick != pointerDownMeta)
                {
                    return;
                }

                var delta = (selectedBrick.CurrentAlignedManipulationPosition_WS -
                            selectedBrick.InitialAlignedManipulationPosition_WS).magnitude;
                if (delta > 0.1f)
                {
                    return;
                }

                {
                    // The cursor must have stayed within the screen tolerance since the press.
                    var pointerDelta = CursorPosition.instance.CursorPosition_SS - pointerDownScreenPosition;
                    var tolerance = PointerTypeManager.GetScreenOffsetTolerance(
                        Config_Lego.MoveTolerance_TouchCm,
                        Config_Lego.MoveTolerance_PercentScreenWidth,
                        Config_Lego.MinMoveTolerance_Pixels);
                    if (pointerDelta.magnitude > tolerance) { return; }
                }
            }

            // The modifier binding may be absent because its lookup is optional, and in that case
            // the rotation is clockwise.
            if (modifierBinding != null && modifierBinding.Data)
            {
                brickRotator.RotateCounterClockwise(selectedBrick);
                return;
            }
            
            brickRotator.RotateClockwise(selectedBrick);
        }
        finally
        {
            // Clearing the saved value means every release needs a fresh press to pass the checks
            // again.
            pointerDownMeta = default(BrickHandlerMeta);
        }
    }
}
