/*
 * Removes a building brick when the "RemoveBrick" input action fires, and the last pointer type
 * decides which brick is removed and which checks apply. AwakeEx gathers three brick-meta
 * bindings, the brick builder and the pointer type manager, and OnEnableEx then registers the
 * input delegates and subscribes to selection and input-type changes. Under touch, a press handler
 * arms the deletion and records where the press happened, and a timed-release handler does the
 * removal. Under mouse or gamepad, only a press handler is registered. Any attempt that reaches
 * the try block disarms the pending touch deletion, whatever its outcome.
 */
using System.Collections;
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


public class BrickRemover_Rewired : AInputDelegator_Rewired
{
    [SerializeField] private string removeBrickAudioId = "Brick_Delete";
    [SerializeField] private string highlightedBrickMetaBindingName = "HighlightedBrickMeta";
    [SerializeField] private string selectedBrickMetaBindingName = "SelectedBrickMeta";
    [SerializeField] private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";
    /// <summary>
    /// Holds the frame in which the selection last changed, or -1 if it never has. RemoveBrick
    /// ignores input in that same frame, so a press that changes the selection does not also
    /// delete. For example, if the selection changes in frame 120, a removal in frame 120 is
    /// dropped and one in frame 121 goes ahead.
    /// </summary>
    int brickSelectionChangedFrameCnt = -1;

    [Injected] RootBinding<BrickHandlerMeta> highlightedBrickMetaBinding;
    [Injected] RootBinding<BrickHandlerMeta> selectedBrickMetaBinding;
    [Injected] RootBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;
    [Injected] BrickBuilder brickBuilder;
    [Injected] PointerTypeManager pointerTypeManager;


    protected override IEnumerable AwakeEx()
    {
        // The three binding lookups use the names in the serialized fields and do not log an error
        // when a binding is missing.
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out highlightedBrickMetaBinding, highlightedBrickMetaBindingName, logErrorWhenNotFound: false),
            GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName, logErrorWhenNotFound: false),
            GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName, logErrorWhenNotFound: false),
            GetService(out pointerTypeManager),
            GetService(out brickBuilder)
            );
    }


    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // Registering here installs the delegates for whichever pointer type is current when the
        // component is enabled.
        Register();
        selectedBrickMetaBinding.DataChanged += SelectedBrickMetaBinding_DataChanged;
        pointerTypeManager.OnInputTypeChanged += PointerTypeManager_OnInputTypeChanged;
    }


    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        selectedBrickMetaBinding.DataChanged -= SelectedBrickMetaBinding_DataChanged;
        pointerTypeManager.OnInputTypeChanged -= PointerTypeManager_OnInputTypeChanged;
        // Disarms any pending touch press, so a press made before disabling cannot finish a
        // deletion after the component is enabled again.
        mayDelete = false;
    }


    void SelectedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
    {
        brickSelectionChangedFrameCnt = Time.frameCount;
    }


    void PointerTypeManager_OnInputTypeChanged()
    {
        // Re-registering rebuilds the delegates for the new pointer type, and the early return
        // keeps an unregistered component from starting to receive input.
        if (!IsRegistered) { return; }
        UnRegister();
        Register();
    }


    protected override void _Register()
    {
        base._Register();

        // Touch needs both a press, which arms the deletion, and a timed release (arguments 0.01f
        // and 0.3f), which removes the brick.
        if (pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Touch)
        {
            Player.AddInputEventDelegate(RemoveBrick, UpdateLoopType.Update, InputActionEventType.ButtonPressedForTimeJustReleased, "RemoveBrick", new object[] { 0.01f, 0.3f });
            Player.AddInputEventDelegate(_RemoveBrickDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "RemoveBrick");
            return;
        }

        Player.AddInputEventDelegate(RemoveBrick, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "RemoveBrick");
    }


    protected override void _UnRegister()
    {
        base._UnRegister();
        // Both delegates are removed whichever pointer type registered them, so unregistering does
        // not depend on the current pointer type.
        Player.RemoveInputEventDelegate(RemoveBrick, UpdateLoopType.Update, "RemoveBrick");
        Player.RemoveInputEventDelegate(_RemoveBrickDown, UpdateLoopType.Update, "RemoveBrick");
    }

    /// <summary>
    /// Set by a touch press and read only by the touch branch of RemoveBrick, which clears it
    /// again.
    /// </summary>
    bool mayDelete = false;
    Vector2 deleteDownMousePosition_SS;
    void _RemoveBrickDown(InputActionEventData a)
    {
        if (ElementManipulationLock.IsLocked) { return; }
        mayDelete = true;
        // Assigning the Vector3 to a Vector2 drops the z component, which leaves a screen-space XY
        // position.
        deleteDownMousePosition_SS = Input.mousePosition;
    }

    public void RemoveBrick(InputActionEventData obj)
    {
        if (ElementManipulationLock.IsLocked) { return; }
        // The >= check drops input that arrives in the same frame as a selection change.
        if (brickSelectionChangedFrameCnt >= Time.frameCount) { return; }

        try
        {
            // Pointer types other than these three do nothing, although the finally block still
            // disarms.
            switch (pointerTypeManager.LastPointerType)
            {
                case PointerTypeManager.PointerType.Mouse:
                {
                    // With the mouse, a valid selected brick blocks deletion of the hovered brick.
                    if (selectedBrickMetaBinding.IsBound && selectedBrickMetaBinding.Data.Valid) { return; }

                    var brick = highlightedBrickMetaBinding.Data.Brick;
                    if (brick == null) { return; }
                    // The position is read before removal so the sound plays where the brick
                    // stood.
                    var position = brick.WorldPosition;

                    if (brickBuilder.RemoveBuildingBrick(brick))
                    {
                        AudioController.Play(removeBrickAudioId, (Vector3) position);
                        highlightedBrickMetaBinding.SetImmediate(new BrickHandlerMeta());
                    }
                    break;
                }
                case PointerTypeManager.PointerType.Touch:
                {
                    if(!mayDelete) { return; }
                    // Releases that come from the keyboard are ignored in touch mode.
                    if(obj.IsCurrentInputSource(Rewired.ControllerType.Keyboard)) { return; }
                    // Compares the release position with the press position, so a drag is not
                    // taken as a tap. For example, a press at (100,100) and a release at (130,140)
                    // give a distance of 50, which cancels the deletion if the tolerance is lower
                    // than that.
                    var delta = Vector3Helper.XY(Input.mousePosition) - deleteDownMousePosition_SS;
                    var tolerance = PointerTypeManager.GetScreenOffsetTolerance(
                        Config_Lego.MoveTolerance_TouchCm,
                        Config_Lego.MoveTolerance_PercentScreenWidth,
                        Config_Lego.MinMoveTolerance_Pixels);
                    if (delta.magnitude > tolerance) { return; }

                    // The selection is cleared first when it refers to the brick about to be
                    // removed. If both references are null, the selection is still reset, and the
                    // null check below then returns.
                    if (selectedBrickMetaBinding.Data.Brick == highlightedBrickMetaBinding.Data.Brick)
                    {
                        selectedBrickMetaBinding.SetImmediate(new BrickHandlerMeta());
                    }
                    
                    var brick = highlightedBrickMetaBinding.Data.Brick;
                    if (brick == null) { return; }
                    var position = brick.WorldPosition;

                    if (brickBuilder.RemoveBuildingBrick(brick))
                    {
                        AudioController.Play(removeBrickAudioId, (Vector3) position);
                        highlightedBrickMetaBinding.SetImmediate(new BrickHandlerMeta());
                    }
                    break;
                }
                case PointerTypeManager.PointerType.Gamepad:
                {
                    // delete the selected brick. There should alway be a selected brick - if the user selects one
                    if (selectedBrickMetaBinding.IsBound)
                    {
                        if (!selectedBrickMetaBinding.Data.Valid) return;
                    }
                    else
                    {
                        return;
                    }

                    // A gamepad removes the selected brick rather than the highlighted one, and
                    // then clears the selection.
                    var brick = selectedBrickMetaBinding.Data.Brick;
                    if (brick == null) { return; }
                    var position = brick.WorldPosition;
                    if (brickBuilder.RemoveBuildingBrick(brick))
                    {
                        selectedBrickMetaBinding.SetImmediate(new BrickHandlerMeta());
                        AudioController.Play(removeBrickAudioId, (Vector3) position);
                    }
                    break;
                }
            }
        }
        finally
        {
            // This clears the flag on every exit from the try block, including its early returns.
            // The returns for the lock and the same-frame check come before the try block and
            // leave the flag unchanged.
            mayDelete = false;
        }
    }
}
