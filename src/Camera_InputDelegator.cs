/*
 * Turns Rewired input from mouse, touch, keyboard and controller into camera events: rotate and
 * pan deltas, zoom amounts, recenter requests and changes to the axis-active flags. Registration
 * hooks Rewired callbacks that count pointer presses, mark digital axes active and track recenter
 * presses. Update handles zoom first, then gates rotate and pan through MayRotateOrPan and builds
 * a per-device delta from the inspector sensitivities, multipliers and hold-time speed curves,
 * together with the global Config_GameSDK factors. The axis-active flags are shared between the
 * callbacks and Update, and they expire unless refreshed within the previous frame. A change of
 * pointer type re-registers the callbacks, because recenter uses a different trigger for the mouse
 * than for other devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// An order of 1 makes Unity run this Update after scripts that keep the default order of 0 in the
/// same frame.
/// </summary>
[DefaultExecutionOrder(1)]
public class Camera_InputDelegator : AInputDelegator_Rewired
{
    #region Events

    /// <summary>
    /// Raised only when the flag actually flips, so listeners can treat it as a start or stop of a
    /// camera drag.
    /// </summary>
    public event Action<bool> RotateAxisActiveChange;
    public event Action<bool> PanAxisActiveChange;
    /// <summary>
    /// The bool is true for user-triggered recenters (button, UI) and false for ones caused by
    /// layer state transitions.
    /// </summary>
    public event Action<bool, RecenterFlags> Recenter;
    public event Action<Vector2> Rotate;
    public event Action<Vector2> Pan;
    /// <summary>
    /// Update always passes false as the bool.
    /// </summary>
    public event Action<float, bool> Zoom;

    #endregion

    #region Inspector

    [Header("Rotate Camera")]

    [Header("Mouse")]
    [SerializeField, FormerlySerializedAs("mouseSensitivity"), Tooltip("value = inputValue * sensitivity * multiplier")]
    private float rotateSensitivity_Mouse = 0.5f;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 rotateMultiplier_Mouse = Vector2.one;

    [Header("Touch")]
    [SerializeField, FormerlySerializedAs("touchSensitivity"), Tooltip("value = inputValue * sensitivity * multiplier")]
    private float rotateSensitivity_Touch = 0.1f;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 rotateMultiplier_Touch = Vector2.one;

    [Header("Keyboard")]
    [SerializeField, FormerlySerializedAs("keyboardSensitivity"), Tooltip("value = inputValue * sensitivity * multiplier * speed")]
    private float rotateSensitivity_Keyboard = 0.5f;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 rotateMultiplier_Keyboard = Vector2.one;
    /// <summary>
    /// Evaluated at the seconds the digital input has been held without a break, so by default the
    /// speed ramps from 100 at the start to 650 after one second.
    /// </summary>
    [SerializeField]
    private AnimationCurve rotateSpeed_Keyboard = new AnimationCurve(new Keyframe(0, 100), new Keyframe(1, 650));

    [Header("Controller")]
    [SerializeField, Tooltip("value = inputValue * sensitivity * multiplier * speed")]
    private float rotateSensitivity_Controller = 0.1f;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 rotateMultiplier_Controller = Vector2.one;
    [SerializeField, FormerlySerializedAs("digitalCameraRotateSpeed")]
    private AnimationCurve rotateSpeed_Controller = new AnimationCurve(new Keyframe(0, 100), new Keyframe(1, 650));

    [Space(20), Header("Pan Camera")]

    [Header("Mouse")]
    [SerializeField, Tooltip("value = inputValue * sensitivity * multiplier")]
    private float panSensitivity_Mouse = 0.5f;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 panMultiplier_Mouse = Vector2.one;

    [Header("Touch")]
    [SerializeField, Tooltip("value = inputValue * sensitivity * multiplier")]
    private float panSensitivity_Touch = 0.1f;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 panMultiplier_Touch = Vector2.one;

    [Header("Keyboard")]
    [SerializeField, Tooltip("value = inputValue * sensitivity * multiplier * speed")]
    private float panSensitivity_Keyboard = 0.5f;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 panMultiplier_Keyboard = Vector2.one;
    [SerializeField]
    private AnimationCurve panSpeed_Keyboard = new AnimationCurve(new Keyframe(0, 100), new Keyframe(1, 650));

    [Header("Controller")]
    [SerializeField, Tooltip("value = inputValue * sensitivity * multiplier * speed")]
    private float panSensitivity_Controller = 1;
    [SerializeField, Tooltip("Can be used to i.e invert axis or make movement in one axis stronger than in another")]
    private Vector2 panMultiplier_Controller = Vector2.one;
    [SerializeField, FormerlySerializedAs("digitalCameraRotateSpeed")]
    private AnimationCurve panSpeed_Controller = new AnimationCurve(new Keyframe(0, 100), new Keyframe(1, 650));

    [Space(20), Header("Zoom Camera")]

    [Header("Mouse")]
    [SerializeField, FormerlySerializedAs("scrollWheelZoomFactor")]
    private float zoomSensitivity_Mouse = 40.0f;

    [Header("Touch")]
    [SerializeField, FormerlySerializedAs("touchZoomFactor")]
    private float zoomSensitivity_Touch = 2.5f;

    [Header("Keyboard")]
    [SerializeField, FormerlySerializedAs("digitalZoomFactor")]
    private float zoomSensitivity_Keyboard = 650;

    [Header("Controller")]
    [SerializeField]
    private float zoomSensitivity_Controller = 650;

    /// <summary>
    /// Each entry pairs a layer state transition with the flags sent on Recenter, and the layers of
    /// all entries decide which layers the state listener watches.
    /// </summary>
    [SerializeField]
    private List<RecenterConfig> recenterTransitions;
    [Space(20), Header("Rewired Actions")]
    [SerializeField]
    private string pointerDownAction = "FingerDown";
    [SerializeField]
    private string cameraDigitalX = "CameraHorizontal";
    [SerializeField]
    private string cameraDigitalY = "CameraVertical";
    [SerializeField]
    private string panXAction = "CameraPanX";
    [SerializeField]
    private string panYAction = "CameraPanY";
    [SerializeField]
    private string rotateXAction = "CameraRotateX";
    [SerializeField]
    private string rotateYAction = "CameraRotateY";
    [SerializeField]
    private string zoomAction = "Zoom";
    [SerializeField]
    private string recenterAction = "Recenter";
    [SerializeField, FormerlySerializedAs("recenterPressTimeController")]
    private float recenterPressTimeControllerTouch = 0.5f;

    #endregion

    private bool _rotateAxisActive;
    private bool _panAxisActive;
    /// <summary>
    /// Frame numbers of the last time each flag was set or kept true, starting at -1 so the flags
    /// count as expired from the first Update.
    /// </summary>
    private int rotateAxisLastActiveFrame = -1;
    private int panAxisLastActiveFrame = -1;
    /// <summary>
    /// The try/finally records the frame even when the early return skips an unchanged value, so
    /// setting true every frame keeps the axis alive without raising RotateAxisActiveChange again.
    /// </summary>
    private bool RotateAxisActive
    {
        get => _rotateAxisActive;
        set
        {
            try
            {
                if (_rotateAxisActive == value) return;

                _rotateAxisActive = value;
                RotateAxisActiveChange?.Invoke(_rotateAxisActive);
            }
            finally
            {
                if (_rotateAxisActive) rotateAxisLastActiveFrame = Time.frameCount;
            }
        }
    }
    private bool PanAxisActive
    {
        get => _panAxisActive;
        set
        {
            try
            {
                if (_panAxisActive == value) return;

                _panAxisActive = value;
                PanAxisActiveChange?.Invoke(_panAxisActive);
            }
            finally
            {
                if (_panAxisActive) panAxisLastActiveFrame = Time.frameCount;
            }
        }
    }

    private PointerTypeManager pointerTypeManager;

    private Vector2 lastMousePosition_SS = Vector2.zero;

    private float curDigitalRotateTime;
    private float curDigitalPanTime;

    /// <summary>
    /// True only when the mouse was the last pointer and at least one of the two digital camera
    /// actions is currently driven by a keyboard.
    /// </summary>
    private bool KeyboardRotateOrPan =>
        SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType == PointerTypeManager.PointerType.Mouse &&
        (Player.GetCurrentInputSources(cameraDigitalX).Any(x => x.controllerType == ControllerType.Keyboard) ||
         Player.GetCurrentInputSources(cameraDigitalY).Any(x => x.controllerType == ControllerType.Keyboard));

    /// <summary>
    /// Unlocked means allowed, and more than one lock holder means denied. With a single holder, a
    /// controller passes only for BrickMoving_InputDelegator. A mouse with keyboard axes passes for
    /// BrickMoving_InputDelegator or MouseOverUIManipulator, and otherwise falls through to the
    /// active-axis check. A mouse without keyboard axes is denied for any holder other than
    /// MouseOverUIManipulator, and with that holder passes only while a camera axis is already
    /// active. Touch while locked is always denied.
    /// </summary>
    private bool MayRotateOrPan
    {
        get
        {
            if (!ElementManipulationLock.IsLocked) return true;
            else if (ElementManipulationLock.LockedBy.Count() > 1) return false;

            if (pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Controller)
            {
                // need to check if lock is by a Brick Manipulator
                
                if (ElementManipulationLock.LockedBy.ElementAt(0).GetType() == typeof(BrickMoving_InputDelegator))
                    return true;
            }
            else if (pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Mouse)
            {
                if (KeyboardRotateOrPan)
                {
                    if (ElementManipulationLock.LockedBy.ElementAt(0).GetType() == typeof(BrickMoving_InputDelegator))
                        return true;

                    if (ElementManipulationLock.LockedBy.ElementAt(0).GetType() == typeof(MouseOverUIManipulator))
                        return true;
                }
                else
                {
                    // if we were locked by other manipulations

                    if (ElementManipulationLock.LockedBy.ElementAt(0).GetType() != typeof(MouseOverUIManipulator))
                        return false;
                }

                // PROBLEM: Both the camera and bricks can be moved at the same time
                
                // SOLUTION: return true if camera-control is active

                if (RotateAxisActive || PanAxisActive)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Number of pointer presses counted, raised only when MayRotateOrPan allows the press and
    /// reset to zero by Update when the button is no longer held.
    /// </summary>
    private int pointerDownCnt;
    private bool PointerDown => pointerDownCnt > 0;
    /// <summary>
    /// Panning counts as locked if either pan action is disabled in the controller map handler, and
    /// RotateLocked follows the same rule for the rotate actions.
    /// </summary>
    private bool PanLocked =>
        !SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled(panXAction) ||
        !SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled(panYAction);
    private bool RotateLocked =>
        !SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled(rotateXAction) ||
        !SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled(rotateYAction);

    [Injected] private StateManager stateManager;
    [Injected] private IBinding<bool> inputModifierDownBinding;
    [SerializeField] private string inputModifierDownBindingName;
	[Injected] private RootBinding<TelroDex.BrickHandlerMeta> manipulatedBrickMetaBinding;
    [SerializeField] private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";
    
    /// <summary>
    /// Reads as false while the binding is not bound, so an unresolved binding behaves like a
    /// released modifier.
    /// </summary>
    public bool ModifierDown => inputModifierDownBinding.IsBound && inputModifierDownBinding.Data;
	
    protected override IEnumerable AwakeEx()
    {
        // The base awake and all three service lookups must finish before the pointer type manager
        // is cached.
        yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
            GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName),
            GetService(out inputModifierDownBinding, inputModifierDownBindingName),
            GetService(out stateManager));

        pointerTypeManager = SingletonInitializationBehaviour<PointerTypeManager>.instance;
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        pointerTypeManager.OnInputTypeChanged += PointerTypeManager_OnInputTypeChanged;

        // Subscribes only for the layers named in recenterTransitions, so other layer changes
        // never reach StateManager_LayerStateChanged.
        StateManager.AddListener(StateManager_LayerStateChanged, recenterTransitions.Select(x => x.LayerStateTransition.Layer), stateManager);

        Register();
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        pointerTypeManager.OnInputTypeChanged -= PointerTypeManager_OnInputTypeChanged;

        StateManager.RemoveListener(StateManager_LayerStateChanged);
    }

    private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
    {
        // Uses the first config whose transition matches, and a transition without any entry
        // raises nothing.
        var relevant = recenterTransitions.FirstOrDefault(x => x.LayerStateTransition == transition);
        if (relevant != null) Recenter?.Invoke(false, relevant.RecenterMode);
    }

    private void PointerTypeManager_OnInputTypeChanged()
    {
        // Re-registering swaps the recenter trigger between the mouse release variant and the
        // long-press variant for the new pointer type.
        if (!IsRegistered) return;
        UnRegister();
        Register();
    }

    protected override void _Register()
    {
        base._Register();

        Player.AddInputEventDelegate(DigitalInput_AxisActive, UpdateLoopType.Update, InputActionEventType.AxisActive, cameraDigitalX);
        Player.AddInputEventDelegate(DigitalInput_AxisActive, UpdateLoopType.Update, InputActionEventType.AxisActive, cameraDigitalY);
        // A long press of 0.01 s acts as the press signal for the pointer action.
        Player.AddInputEventDelegate(_PointerDown, UpdateLoopType.Update, InputActionEventType.ButtonLongPressConsumable, pointerDownAction, .01f);
        Player.AddInputEventDelegate(_PointerUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, pointerDownAction);
        Player.AddInputEventDelegate(_RecenterDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, recenterAction);

        // Non-mouse devices recenter after holding for recenterPressTimeControllerTouch, while the
        // mouse recenters on the unpressed event with the arguments 0 and 0.3.
        if (pointerTypeManager.LastPointerType != PointerTypeManager.PointerType.Mouse)
        {
            // doesn't matter too much that this is shorter than the time we actually hold the button. But it is necessary to have something
            Player.AddInputEventDelegate(_Recenter, UpdateLoopType.Update, InputActionEventType.ButtonLongPressConsumable, recenterAction, recenterPressTimeControllerTouch);
        }
        else
        {
            Player.AddInputEventDelegate(_Recenter, UpdateLoopType.Update, InputActionEventType.ButtonUnpressed, recenterAction, 0f, 0.3f);
        }
    }

    protected override void _UnRegister()
    {
        base._UnRegister();

        Player.RemoveInputEventDelegate(DigitalInput_AxisActive, UpdateLoopType.Update, InputActionEventType.AxisActive, cameraDigitalX);
        Player.RemoveInputEventDelegate(DigitalInput_AxisActive, UpdateLoopType.Update, InputActionEventType.AxisActive, cameraDigitalY);
        Player.RemoveInputEventDelegate(_PointerDown, UpdateLoopType.Update, InputActionEventType.ButtonLongPressConsumable, pointerDownAction);
        Player.RemoveInputEventDelegate(_PointerUp, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, pointerDownAction);
        Player.RemoveInputEventDelegate(_RecenterDown, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, recenterAction);
        // Both recenter variants are removed because either one may have been registered,
        // depending on the pointer type at registration.
        Player.RemoveInputEventDelegate(_Recenter, UpdateLoopType.Update, InputActionEventType.ButtonUnpressed, recenterAction);
        Player.RemoveInputEventDelegate(_Recenter, UpdateLoopType.Update, InputActionEventType.ButtonLongPressConsumable, recenterAction);

        // Clearing the count and flags keeps nothing active while unregistered, and the setters
        // raise the change events if a flag was true.
        pointerDownCnt = 0;
        RotateAxisActive = false;
        PanAxisActive = false;
    }

    /// <summary>
    /// On the first press the mouse position is stored, so the first drag delta is measured from
    /// the press point. The count is raised, then undone if the camera may not move, so a denied
    /// press never counts as held.
    /// </summary>
    public void _PointerDown(InputActionEventData a)
    {
        if (pointerDownCnt == 0)
        {
            lastMousePosition_SS = Input.mousePosition;
        }
        pointerDownCnt++;

        if (!MayRotateOrPan)
        {
            pointerDownCnt--;
            return;
        }
    }

    public void _PointerUp(InputActionEventData a)
    {
        // Clamped at zero because Update or _UnRegister may already have reset the count before
        // the release arrives.
        pointerDownCnt = Mathf.Max(0, pointerDownCnt - 1);
    }

    private Vector2 recenterDownPosition_SS;
    private bool recenterValid = true;
    /// <summary>
    /// Arms the recenter and stores the cursor position, and Update's mouse branch disarms it once
    /// a pointer drag moves past the tolerance, so a drag does not also recenter on release.
    /// </summary>
    private void _RecenterDown(InputActionEventData a)
    {
        recenterValid = true;
        recenterDownPosition_SS = SingletonInitializationBehaviour<CursorPosition>.instance.CursorPosition_SS;
    }

    /// <summary>
    /// Ignores recenterValid, and only checks that the recenter action is enabled in the controller
    /// map.
    /// </summary>
    public void RecenterWithUIButton()
    {
        if (SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled(recenterAction))
        {
            Recenter?.Invoke(true, RecenterFlags.SnapPosition);
        }
    }

    /// <summary>
    /// Called by whichever trigger was registered, and raises Recenter only while the press is
    /// still armed.
    /// </summary>
    private void _Recenter(InputActionEventData a)
    {
        if (recenterValid)
        {
            Recenter?.Invoke(true, RecenterFlags.SnapPosition);
        }
    }

    /// <summary>
    /// Rewired calls this on each frame a digital camera axis is active. The modifier chooses pan
    /// and otherwise rotate, and setting a flag refreshes its last-active frame so Update keeps it
    /// alive.
    /// </summary>
    private void DigitalInput_AxisActive(InputActionEventData obj)
    {
        if (!MayRotateOrPan) return;
        
        if (ModifierDown)
        {
            RotateAxisActive = false;
            PanAxisActive = !PanLocked;
        }
        else
        {
            PanAxisActive = false;
            RotateAxisActive = !RotateLocked;
        }
    }

    private void Update()
    {
        if (!IsRegistered) return;

        // zooming
        float zoomAmount = -Player.GetAxis(zoomAction);

        // The axis sign is flipped before scaling. A relative mouse axis (a wheel) is scaled per
        // event, while an absolute one (keys bound to zoom with the mouse as last pointer) uses
        // Time.deltaTime. Touch is divided by Screen.width, so a pinch amount of 10 with
        // sensitivity 2.5 on a 1000 px screen gives -10 * 2.5 / 1000 = -0.025.
        if (zoomAmount != 0)
        {
            switch (pointerTypeManager.LastPointerType)
            {
                case PointerTypeManager.PointerType.Mouse:
                    if (Player.GetAxisCoordinateMode(zoomAction) == AxisCoordinateMode.Relative)
                    {
                        zoomAmount *= zoomSensitivity_Mouse * Config_GameSDK.MouseZoomSensitivity;
                    }
                    else
                    {
                        zoomAmount *= zoomSensitivity_Keyboard * Time.deltaTime * Config_GameSDK.KeyboardZoomSensitivity;
                    }
                    break;
                case PointerTypeManager.PointerType.Controller:
                    zoomAmount *= zoomSensitivity_Controller * Time.deltaTime * Config_GameSDK.ControllerZoomSensitivity;
                    break;
                case PointerTypeManager.PointerType.Touch:
                    zoomAmount *= zoomSensitivity_Touch / Screen.width;
                    break;
            }

            // Zoom is emitted before the MayRotateOrPan check, so a manipulation lock blocks
            // rotate and pan but not zoom.
            Zoom?.Invoke(zoomAmount, false);
        }

        // When the camera may not move, both flags and the press count are dropped, so nothing
        // resumes by itself once the lock is released.
        if (!MayRotateOrPan)
        {
            RotateAxisActive = false;
            PanAxisActive = false;
            pointerDownCnt = 0;
            return;
        }

        // usually, we get a 'ButtonUnpressed-Callback' but for some reason we don't get it every time, so we just poll this here

        if (!Player.GetButton(pointerDownAction))
        {
            pointerDownCnt = 0;
        }

        // Expires axes that were not refreshed during the previous frame. Example: active at frame
        // 10, not set at frame 11, so cleared at 12.
        if (rotateAxisLastActiveFrame < Time.frameCount - 1)
        {
            RotateAxisActive = false;
        }
        if (panAxisLastActiveFrame < Time.frameCount - 1)
        {
            PanAxisActive = false;
        }

        // Stays zero for any pointer type or branch that produces no movement.
        Vector2 delta = Vector2.zero;

        switch (pointerTypeManager.LastPointerType)
        {
            case PointerTypeManager.PointerType.Mouse:
                if (PointerDown)
                {
                    // Tolerance comes from the Config_Lego values given to
                    // GetScreenOffsetTolerance, and once exceeded the press stays disarmed until
                    // the next _RecenterDown.
                    if (recenterValid)
                    {
                        Vector2 offset = SingletonInitializationBehaviour<CursorPosition>.instance.CursorPosition_SS - recenterDownPosition_SS;
                        var tolerance = PointerTypeManager.GetScreenOffsetTolerance(
                            TelroDex.Config_Lego.MoveTolerance_TouchCm,
                            TelroDex.Config_Lego.MoveTolerance_PercentScreenWidth, 
                            TelroDex.Config_Lego.MinMoveTolerance_Pixels);

                        if (offset.magnitude > tolerance)
                        {
                            recenterValid = false;
                        }
                    }

                    // The modifier turns a mouse drag into a pan instead of a rotate. For example,
                    // moving from (100,100) to (110,104) with sensitivity 0.5 and multiplier (1,1)
                    // gives (5,2). The stored position is updated only in the branch that runs.
                    if (ModifierDown)
                    {
                        if (!PanLocked)
                        {
                            PanAxisActive = true;

                            Vector2 mousePosition_SS = Input.mousePosition.XY();

                            delta = mousePosition_SS - lastMousePosition_SS;
                            delta *= panSensitivity_Mouse;
                            delta *= panMultiplier_Mouse;
                            lastMousePosition_SS = mousePosition_SS;

                            Pan?.Invoke(delta);
                        }
                    }
                    else
                    {
                        if (!RotateLocked)
                        {
                            RotateAxisActive = true;

                            Vector2 mousePosition_SS = Input.mousePosition.XY();

                            delta = mousePosition_SS - lastMousePosition_SS;
                            delta *= rotateSensitivity_Mouse;
                            delta *= rotateMultiplier_Mouse;
                            lastMousePosition_SS = mousePosition_SS;

                            Rotate?.Invoke(delta);
                        }
                    }
                }
                else
                {
                    // Without a drag, keyboard rotation depends on RotateAxisActive, which
                    // DigitalInput_AxisActive keeps refreshed. With axis (1,0), a curve value of
                    // 100, sensitivity 0.5, deltaTime 0.016, config factors of 1 and a width of
                    // 1920, the delta is 1 * 100 * 0.5 * 0.016 * 1920 = 1536 on x.
                    if (RotateAxisActive)
                    {
                        Vector2 cameraDigital = Player.GetAxis2D(cameraDigitalX, cameraDigitalY);

                        if (cameraDigital.sqrMagnitude > 0)
                        {
                            // The hold timer only grows while input is non-zero, and resets to
                            // zero when input stops or the flag drops, so the speed curve restarts
                            // from its first key.
                            curDigitalRotateTime += Time.deltaTime;

                            Vector2 digitalDelta = cameraDigital;
                            digitalDelta *= rotateSpeed_Keyboard.Evaluate(curDigitalRotateTime);
                            digitalDelta *= rotateMultiplier_Keyboard;
                            digitalDelta *= rotateSensitivity_Keyboard;
                            digitalDelta *= Time.deltaTime * Config_GameSDK.KeyboardRotateSensitivity *
                                            Config_GameSDK.KeyboardRotateInvertInputMultiplier;

                            digitalDelta *= Screen.width;

                            Rotate?.Invoke(digitalDelta);
                        }
                        else curDigitalRotateTime = 0;
                    }
                    else curDigitalRotateTime = 0;

                    // Same scheme as rotation, with the pan curve and settings and no invert
                    // factor.
                    if (PanAxisActive)
                    {
                        Vector2 cameraDigital = Player.GetAxis2D(cameraDigitalX, cameraDigitalY);

                        if (cameraDigital.sqrMagnitude > 0)
                        {
                            curDigitalPanTime += Time.deltaTime;

                            Vector2 digitalDelta = cameraDigital;
                            digitalDelta *= panSpeed_Keyboard.Evaluate(curDigitalPanTime);
                            digitalDelta *= panMultiplier_Keyboard;
                            digitalDelta *= panSensitivity_Keyboard;
                            digitalDelta *= Time.deltaTime * Config_GameSDK.KeyboardPanSensitivity;

                            digitalDelta *= Screen.width;

                            Pan?.Invoke(digitalDelta);
                        }
                        else curDigitalPanTime = 0;
                    }
                    else curDigitalPanTime = 0;
                }
                break;
            // Both timers reset while their flag is off. Pan is checked first and returns after
            // emitting, so at most one of Pan or Rotate fires per frame and pan wins when both are
            // active.
            case PointerTypeManager.PointerType.Controller:
                {
                    Vector2 cameraDigital = Player.GetAxis2D(cameraDigitalX, cameraDigitalY);

                    if (!PanAxisActive) curDigitalPanTime = 0;
                    if (!RotateAxisActive) curDigitalRotateTime = 0;

                    if (PanAxisActive)
                    {
                        curDigitalPanTime += Time.deltaTime;

                        delta = cameraDigital;
                        delta *= panSpeed_Controller.Evaluate(curDigitalPanTime);
                        delta *= panMultiplier_Controller;
                        delta *= panSensitivity_Controller;
                        delta *= Time.deltaTime * Config_GameSDK.ControllerPanSensitivity;

                        delta *= Screen.width;

                        Pan?.Invoke(delta);
                        return;
                    }

                    if (RotateAxisActive)
                    {
                        curDigitalRotateTime += Time.deltaTime;

                        delta = cameraDigital;
                        delta *= rotateSpeed_Controller.Evaluate(curDigitalRotateTime);
                        delta *= rotateMultiplier_Controller;
                        delta *= rotateSensitivity_Controller;
                        delta *= Time.deltaTime * Config_GameSDK.ControllerRotateSensitivity *
                                 Config_GameSDK.ControllerRotateInvertInputMultiplier;

                        delta *= Screen.width;

                        Rotate?.Invoke(delta);
                        return;
                    }
                }
                break;
            // Touch reads the rotate actions first, but only if rotation is unlocked. A non-zero
            // result becomes a pan when the modifier is down (the same rotate axes re-read with
            // the pan settings) and a rotate otherwise. A zero result falls back to the dedicated
            // pan actions. The flags are never cleared here, and they expire through the frame
            // check above.
            case PointerTypeManager.PointerType.Touch:
            {
                if (!RotateLocked)
                {
                    delta = Player.GetAxis2D(rotateXAction, rotateYAction);
                    delta *= rotateMultiplier_Touch;
                    delta *= rotateSensitivity_Touch;
                }

                if (delta.sqrMagnitude > 0)
                {
                    if (ModifierDown)
                    {
                        if (!PanLocked)
                        {
                            delta = Player.GetAxis2D(rotateXAction, rotateYAction);
                            delta *= panMultiplier_Touch;
                            delta *= panSensitivity_Touch;
                            PanAxisActive = true;
                            Pan?.Invoke(delta);
                        }
                    }
                    else {
                        RotateAxisActive = true;
                        Rotate?.Invoke(delta);
                    }
                }
                else
                {
                    delta = Player.GetAxis2D(panXAction, panYAction);
                    delta *= panMultiplier_Touch;
                    delta *= panSensitivity_Touch;
                    if (delta.sqrMagnitude > 0 && !PanLocked)
                    {
                        PanAxisActive = true;
                        Pan?.Invoke(delta);
                    }
                }

                break;
            }
        }
    }
    
    /// <summary>
    /// AllSnappy is -1, so every bit is set, while AllSmooth is 0 with none set, and the three
    /// named bits can be combined.
    /// </summary>
    [Flags]
    public enum RecenterFlags
    {
        AllSnappy = -1,
        AllSmooth = 0,
        SnapPosition = 1 << 0,
        SnapRotation = 1 << 1,
        SnapZoom = 1 << 2
    }

    /// <summary>
    /// Serialized pair from the inspector, read by StateManager_LayerStateChanged to choose the
    /// flags for a matching transition.
    /// </summary>
    [Serializable]
    public class RecenterConfig
    {
        [SerializeField]
        private LayerStateTransition layerStateTransition;
        public LayerStateTransition LayerStateTransition => layerStateTransition;

        [SerializeField]
        private RecenterFlags recenterMode;
        public RecenterFlags RecenterMode => recenterMode;
    }
}
