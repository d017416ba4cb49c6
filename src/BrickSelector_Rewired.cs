/*
 * Turns Rewired "SelectBrick" button events into brick selection, and keeps a gizmo binding
 * pointing at the brick the gizmo should show. Data moves between named bindings that are resolved
 * in AwakeEx: the highlighted brick is copied into the selected and gizmo bindings on select. The
 * selected binding is cleared on deselect. Which event types feed which handler depends on the
 * last pointer type, so a pointer type change tears down the delegates and adds them again. Each
 * frame, and whenever the selected brick changes, UpdateGizmoMeta picks the gizmo brick from the
 * manipulated, selected and highlighted bindings.
 */
using System.Collections;
using System.Collections.Generic;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using UnityEngine;
using RewiredPlayer = Rewired.Player;

/// <summary>
/// A negative order makes Unity run this script's Update before scripts left at the default order
/// of 0.
/// </summary>
[DefaultExecutionOrder(-100)]
public class BrickSelector_Rewired : AInputDelegator_Rewired
{
    [Injected] private IBinding<BrickHandlerMeta> highlightedBrickMetaBinding;
    [SerializeField] private string highlightedBrickMetaBindingName = "HighlightedBrickMeta";

    [Injected] private RootBinding<BrickHandlerMeta> selectedBrickMetaBinding;
    [SerializeField] private string selectedBrickMetaBindingName = "SelectedBrickMeta";

    [Injected] private IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;
    [SerializeField] private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

    [Injected] private RootBinding<BrickHandlerMeta> gizmoBrickMetaBinding;
    [SerializeField] private string gizmoBrickMetaBindingName = "GizmoBrickMeta";

    [Injected] private IBinding<bool> buildDownBinding;
    [SerializeField] private string buildDownBindingName;


    [Injected] private CursorPosition cursorPosition;

    private PointerTypeManager pointerTypeManager;

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out cursorPosition),
            GetService(out buildDownBinding, buildDownBindingName),
            GetService(out gizmoBrickMetaBinding, gizmoBrickMetaBindingName),
            GetService(out highlightedBrickMetaBinding, highlightedBrickMetaBindingName),
            GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName),
            GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName)
        );

        pointerTypeManager = SingletonInitializationBehaviour<PointerTypeManager>.instance;
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        Register();

        pointerTypeManager.OnInputTypeChanged += PointerTypeManager_OnInputTypeChanged;
        selectedBrickMetaBinding.DataChanged += SelectedBrickMetaBinding_DataChanged;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        pointerTypeManager.OnInputTypeChanged -= PointerTypeManager_OnInputTypeChanged;
        selectedBrickMetaBinding.DataChanged -= SelectedBrickMetaBinding_DataChanged;
    }

    /// <summary>
    /// Changes that keep the same brick are ignored. Otherwise the old gizmo target is cleared
    /// before it is recomputed, so the gizmo never shows a stale brick.
    /// </summary>
    void SelectedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
    {
        if (before.Brick == after.Brick)
            return;
        
        gizmoBrickMetaBinding.SetImmediate(default);
        UpdateGizmoMeta();
    }


    /// <summary>
    /// Delegates are re-added only if they were already registered, so a disabled or unregistered
    /// selector stays silent.
    /// </summary>
    private void PointerTypeManager_OnInputTypeChanged()
    {
        if (!IsRegistered)
            return;

        UnRegister();
        Register();
    }

    /// <summary>
    /// lockSelect is set by a mouse double-tap deselect so that no select runs again until the
    /// button is released.
    /// </summary>
    private bool lockSelect;
    /// <summary>
    /// Set when a touch select lands on empty space; ButtonReleased then deselects if the finger
    /// barely moved from touchPressedCursorPosition.
    /// </summary>
    private bool mayDeselectOnRelease;
    private Vector2 touchPressedCursorPosition;

    /// <summary>
    /// With a mouse, a single press selects, a double tap deselects and a release unlocks. With
    /// touch, a double tap selects and the other press/release event goes to ButtonReleased. A
    /// gamepad only selects on double tap.
    /// </summary>
    protected override void _Register()
    {
        base._Register();

        switch (pointerTypeManager.LastPointerType)
        {
            case PointerTypeManager.PointerType.Mouse:
                Player.AddInputEventDelegate(SelectBrick, Rewired.UpdateLoopType.Update,
                    Rewired.InputActionEventType.ButtonJustPressedOrJustReleasedOrUp_UpImmediate, "SelectBrick", 0.01f, 0.5f);
                Player.AddInputEventDelegate(DeSelectBrick, Rewired.UpdateLoopType.Update,
                    Rewired.InputActionEventType.ButtonDoubleTapped, "SelectBrick");
                Player.AddInputEventDelegate(ButtonReleased, Rewired.UpdateLoopType.Update,
                    Rewired.InputActionEventType.ButtonJustReleased, "SelectBrick");
                break;
            case PointerTypeManager.PointerType.Touch:
                Player.AddInputEventDelegate(SelectBrick, Rewired.UpdateLoopType.Update,
                    Rewired.InputActionEventType.ButtonDoubleTapped, "SelectBrick");
                Player.AddInputEventDelegate(ButtonReleased, Rewired.UpdateLoopType.Update,
                    Rewired.InputActionEventType.ButtonJustPressedOrJustReleasedOrUp_UpImmediate, "SelectBrick", 0.01f, 0.5f);
                break;
            case PointerTypeManager.PointerType.Gamepad:
                Player.AddInputEventDelegate(SelectBrick, Rewired.UpdateLoopType.Update,
                    Rewired.InputActionEventType.ButtonDoubleTapped, "SelectBrick");
                break;
        }

        lockSelect = false;
    }

    protected override void _UnRegister()
    {
        base._UnRegister();

        // All three handlers are removed whichever pointer type added them.
        Player.RemoveInputEventDelegate(SelectBrick, Rewired.UpdateLoopType.Update, "SelectBrick");
        Player.RemoveInputEventDelegate(DeSelectBrick, Rewired.UpdateLoopType.Update, "SelectBrick");
        Player.RemoveInputEventDelegate(ButtonReleased, Rewired.UpdateLoopType.Update, "SelectBrick");
    }

    void Update()
    {
        if (!IsRegistered)
            return;

        UpdateGizmoMeta();
    }

    /// <summary>
    /// Gizmo priority is the manipulated brick, then the selected brick while the build button is
    /// held, then the highlighted brick if it is the selected one, otherwise nothing. Touch is
    /// skipped, and with no valid selection the gizmo keeps its value.
    /// </summary>
    private void UpdateGizmoMeta()
    {
        var lastType = pointerTypeManager.LastPointerType;
        if (lastType == PointerTypeManager.PointerType.Touch)
            return;

        if (selectedBrickMetaBinding.IsBound)
        {
            if (selectedBrickMetaBinding.Data.Valid)
            {
                if (manipulatedBrickMetaBinding.IsBound && manipulatedBrickMetaBinding.Data.Valid)
                {
                    gizmoBrickMetaBinding.SetImmediate(manipulatedBrickMetaBinding.Data);
                    return;
                }

                if (buildDownBinding.Data)
                {
                    gizmoBrickMetaBinding.SetImmediate(selectedBrickMetaBinding.Data);
                    return;
                }

                if (highlightedBrickMetaBinding.IsBound && highlightedBrickMetaBinding.Data.Brick == selectedBrickMetaBinding.Data.Brick)
                {
                    gizmoBrickMetaBinding.SetImmediate(highlightedBrickMetaBinding.Data);
                    return;
                }

                gizmoBrickMetaBinding.SetImmediate(default);
            }
        }
    }

    /// <summary>
    /// On touch, a select over no valid highlighted brick only records the press position for a
    /// possible deselect on release. On mouse, an existing selection is kept; only a double tap
    /// removes it.
    /// </summary>
    private void SelectBrick(Rewired.InputActionEventData obj)
    {
        if (ElementManipulationLock.IsLocked || lockSelect)
            return;

        switch (pointerTypeManager.LastPointerType)
        {
            case PointerTypeManager.PointerType.Touch:
                if (!highlightedBrickMetaBinding.IsBound || !highlightedBrickMetaBinding.Data.Valid)
                {
                    mayDeselectOnRelease = true;
                    touchPressedCursorPosition = cursorPosition.CursorPosition_SS;
                    return;
                }

                mayDeselectOnRelease = false;
                break;
            
            case PointerTypeManager.PointerType.Mouse:
                if (selectedBrickMetaBinding.IsBound && selectedBrickMetaBinding.Data.Valid)
                    return;
                break;                
        }

        selectedBrickMetaBinding.SetImmediate(highlightedBrickMetaBinding.Data);
        gizmoBrickMetaBinding.SetImmediate(highlightedBrickMetaBinding.Data);
    }

    /// <summary>
    /// Only the mouse deselects here; touch deselects via ButtonReleased.
    /// </summary>
    private void DeSelectBrick(Rewired.InputActionEventData obj)
    {
        if (!selectedBrickMetaBinding.IsBound || !selectedBrickMetaBinding.Data.Valid)
            return;

        var lastType = pointerTypeManager.LastPointerType;
        if (lastType != PointerTypeManager.PointerType.Mouse)
            return;

        selectedBrickMetaBinding.SetImmediate(default);
        lockSelect = true;
    }

    /// <summary>
    /// Always releases the select lock. After a touch select on empty space, it clears the
    /// selection unless the cursor moved past the tolerance. If that tolerance were 10 px, an
    /// offset of (3, 4) is 5 px long and deselects, while a drag of (8, 8), about 11.3 px, keeps
    /// the selection.
    /// </summary>
    private void ButtonReleased(Rewired.InputActionEventData obj) 
    {
        lockSelect = false;

        if (mayDeselectOnRelease)
        {
            mayDeselectOnRelease = false;
            var offset = cursorPosition.CursorPosition_SS - touchPressedCursorPosition;
            var tolerance = PointerTypeManager.GetScreenOffsetTolerance(
                Config_Lego.MoveTolerance_TouchCm,
                Config_Lego.MoveTolerance_PercentScreenWidth,
                Config_Lego.MinMoveTolerance_Pixels);
            if (offset.magnitude > tolerance)
                return;

            selectedBrickMetaBinding.SetImmediate(default);
        }
    }
}
