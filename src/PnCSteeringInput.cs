/*
 * Turns touch or mouse presses into movement for the selected minifigure through a Rewired custom
 * controller whose two axes carry a direction toward a ground point. On enable it creates that
 * controller, attaches it to player assignToPlayer and hooks the input source update event; on
 * disable it unhooks and destroys it. Each update casts the pointer onto a plane at the
 * character's height and moves a target indicator there. It keeps steering until the character is
 * near the target, a release stop rule applies, or the character stalls while facing the target.
 */
using System;
using System.Collections;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.PlayerInput;
using Rewired;
using UnityEngine;
using UnityEngine.AI;

public class PnCSteeringInput : InitializationBehaviour
{
    [SerializeField] private SavedOptionConfig stopOnFingerUpOptionConfig;
    [SerializeField] private SavedOptionConfig stopOnMouseUpOptionConfig;
    
    /// <summary>
    /// A press held no longer than this many seconds stops movement on release; a longer hold keeps
    /// walking to the last target unless the stop option is set.
    /// </summary>
    [SerializeField] private float minInputTimeForContinousMovement_Mouse = 0.2f;
    [SerializeField] private float minInputTimeForContinousMovement_Touch = 0.3f;
    
    [SerializeField] private int controllerSourceId;
    [SerializeField] private int assignToPlayer;
    [SerializeField] private GameObject targetIndicatorPrefab;

    /// <summary>
    /// Compared against the distance between the XZ() values of target and character; anything
    /// closer ends steering.
    /// </summary>
    [SerializeField] private float stoppingDistance = 10f;
    /// <summary>
    /// Speed below which a steady, target-facing character counts as stalled and is stopped.
    /// </summary>
    [SerializeField] private float stoppingVelocityMagnitude = 30f;

    [Injected] private IBinding<TelroDex.MinifigureAnimatorUpdater> selectedMinifigureBinding;
    [Injected] private OptionsProfile optionsProfile;
    [Injected] private PointerTypeManager pointerTypeManager;
    [Injected] private NavMeshSurface surface;
    
    private Player player;
    private ICharacterController characterController;
    private TelroDex.MinifigureAnimatorUpdater characterControllerOwner;
    private CustomController customController;
    
    private Vector3 worldHitPosition;
    private GameObject targetIndicatorInstance;
    
    /// <summary>
    /// Frame of the last pointer sample, so the target is sampled at most once per frame even if
    /// the update event fires more often.
    /// </summary>
    private int inputFrameCnt;
    /// <summary>
    /// True while a press is being followed; it stays set after release until a stop rule clears
    /// it.
    /// </summary>
    private bool inputGiven;

    private bool active;
    private Vector2 movementDirection;

    private bool stopOnFingerUp;
    private bool stopOnMouseUp;
    
    /// <summary>
    /// Seconds the pointer has been held during this press, summed from Time.deltaTime.
    /// </summary>
    private float inputDownTime;
    
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
                              GetService(out selectedMinifigureBinding),
                              GetService(out optionsProfile, null, false, true, true),
                              GetService(out surface),
                             GetService(out pointerTypeManager));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        
        // The axes of player 0 are read later to cancel mouse steering.
        player = ReInput.players.GetPlayer(0);
        
        ReInput.InputSourceUpdateEvent += ReInput_InputSourceUpdateEvent;

        // A controller left from an earlier enable is removed and destroyed before a new one is
        // made, so only one stays attached.
        if(customController != null)
        {
            ReInput.players.GetPlayer(assignToPlayer)?.controllers?.RemoveController(customController);
            ReInput.controllers?.DestroyCustomController(customController);
        }
        
        customController = ReInput.controllers.CreateCustomController(controllerSourceId);
        ReInput.players.GetPlayer(assignToPlayer).controllers.AddController(customController, false);
        
        // Rewired pulls axis values through GetAxisValueCallback, which reports movementDirection
        // only while active.
        customController.SetAxisUpdateCallback(GetAxisValueCallback);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        inputGiven = false;
        
        ReInput.InputSourceUpdateEvent -= ReInput_InputSourceUpdateEvent;
        
        // Teardown is skipped when Rewired is no longer ready.
        if(ReInput.isReady)
        {
            ReInput.players.GetPlayer(assignToPlayer)?.controllers?.RemoveController(customController);
            ReInput.controllers?.DestroyCustomController(customController);
        }
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        
        if(HasChanged(optionsProfile))
        {
            // Option values are cached here and refreshed only when the options profile changes.
            stopOnFingerUp = optionsProfile.GetBoolOptionValue(stopOnFingerUpOptionConfig);
            stopOnMouseUp = optionsProfile.GetBoolOptionValue(stopOnMouseUpOptionConfig);
        }
    }

    private void ReInput_InputSourceUpdateEvent()
    {
        // Cleared first so that every early return leaves both axes at zero.
        active = false;
            
        if(!selectedMinifigureBinding.IsBound)
            return;

        // The controller is looked up again only when the selected minifigure changes.
        if(characterController == null || characterControllerOwner != selectedMinifigureBinding.Data)
        {
            characterControllerOwner = selectedMinifigureBinding.Data;
            characterController = selectedMinifigureBinding.Data.GetComponent<ICharacterController>();
        }
        
        var pointerCount = 0;
        // The mouse counts as one pointer only while its left button is held and no
        // MouseOverUIManipulator holds a lock.
        if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Touch)
            pointerCount = CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.Restricted);
        else if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Mouse && Input.GetMouseButton(0))
        {
            // mouse
            if(!ElementManipulationLock.LockedBy.Any(x => x is MouseOverUIManipulator))
                // ignore opt in/out etc.
                pointerCount = 1;
        }
            
        // Nothing is being followed and nothing is pressed, so the controller stays idle.
        if(!inputGiven && pointerCount == 0)
        {
            inputDownTime = 0f;
            return;
        }

        inputGiven = true;

        // New targets are taken only while a pointer is pressed, at most once per frame; after
        // release the last target stays.
        if(pointerCount > 0 && Time.frameCount > inputFrameCnt)
        {
            inputFrameCnt = Time.frameCount;
                
            var inputUsed = false;
            
            // handle input
            try
            {
                if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Touch)
                {
                    var touch = CSTouchInput.GetTouch(CSTouchInput.TouchSelector.Restricted, 0);
                    
                    // An ending touch gives no new target, so the previous one is kept.
                    if(touch.phase != TouchPhase.Ended)
                    {
                        // calculate ground plane at current player y height
                        var groundPlane = new Plane(Vector3.up, selectedMinifigureBinding.Data.transform.position);
                
                        // calculate touch ray in world space from finger position
                        var touchRay = Camera.main.ScreenPointToRay(touch.position);
                
                        // intersect
                        if(groundPlane.Raycast(touchRay, out var enter))
                        {
                            worldHitPosition = touchRay.origin + touchRay.direction * enter;
                            inputUsed = true;
                        }
                    }
                }

                if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Mouse)
                {
                    // The plane passes through the character, so the hit point lies at the
                    // character's height.
                    var groundPlane = new Plane(Vector3.up, selectedMinifigureBinding.Data.transform.position);
                    var worldRay = Camera.main.ScreenPointToRay(Input.mousePosition);
                    
                    if(groundPlane.Raycast(worldRay, out var enter))
                    {
                        worldHitPosition = worldRay.origin + worldRay.direction * enter;
                        inputUsed = true;
                    }

                    // A collider on the surface's layers hit within the plane distance enter
                    // replaces the plane point with the actual hit.
                    if(selectedMinifigureBinding.Data.gameObject.scene.GetPhysicsScene().Raycast(
                        worldRay.origin,
                        worldRay.direction,
                        out var rayCastHit,
                        enter,
                        surface.layerMask,
                        QueryTriggerInteraction.UseGlobal))
                    {
                        worldHitPosition = rayCastHit.point;
                        inputUsed = true;
                    }
                }
                
                // The indicator is created on first use and then reused while steering continues.
                if(inputUsed && targetIndicatorPrefab != null)
                {
                    if(targetIndicatorInstance == null)
                        targetIndicatorInstance = targetIndicatorPrefab.Instantiate();
                    
                    targetIndicatorInstance.transform.position = worldHitPosition;
                }
            }
            catch(Exception)
            {
                // something went wrong, we don't have any valid input
                // ignore this input until release
                inputGiven = false;
                return;
            }
        }
        
        var inputJustReleased = false;
        // Release rules, for example with minInputTimeForContinousMovement_Mouse at 0.2: a 0.15 s
        // click stops on release, while a 0.5 s hold keeps walking to the last target unless
        // stopOnMouseUp is set. For the mouse, any input on player 0's movement axes also stops
        // steering.
        if(pointerCount == 0)
        {
            if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Touch)
            {
                if(inputDownTime <= minInputTimeForContinousMovement_Touch || stopOnFingerUp)
                    inputJustReleased = true;
            }

            if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Mouse)
            {
                if(inputDownTime <= minInputTimeForContinousMovement_Mouse || stopOnMouseUp)
                    inputJustReleased = true;

                if(player.GetAxis2D("Horizontal", "Vertical").magnitude >0.001f)
                    inputJustReleased = true;
            }
        }

        // Clamped to length 1: a target 20 units away along x gives (1, 0), while a shorter vector
        // is kept as is.
        movementDirection = worldHitPosition.XZ() - selectedMinifigureBinding.Data.transform.position.XZ();
        movementDirection = Vector2.ClampMagnitude(movementDirection, 1f);
        // Runs only on frames with no new pointer sample, that is, while walking to a released
        // target.
        if(!inputJustReleased && inputFrameCnt < Time.frameCount)
        {
            // slow and moving into "same" direction as intended
            // --> stop moving
            
            var _velocity = characterController.Velocity;
            var _lastVelocity = characterController.LastVelocity;

            // A dot product above 0.9 with the unit forward needs the character to face within
            // about 26 degrees of the target and the direction to be nearly full length.
            if(Vector2.Dot(selectedMinifigureBinding.Data.transform.forward.XZ(), movementDirection) > 0.9f)
            {
                var speed = _velocity.magnitude;
                var lastVelocity = _lastVelocity.magnitude;
                    
                // Velocity differs from LastVelocity by less than 0.1 and speed is under
                // stoppingVelocityMagnitude, so the character is held up short of the target and
                // steering ends.
                if((_velocity - _lastVelocity).magnitude < 0.1f)
                {
                    // not accelerating
                    if(speed < stoppingVelocityMagnitude)
                    {
                        inputJustReleased = true;
                    }
                }
            }
        }
        
        var dirToTarget = worldHitPosition.XZ() - selectedMinifigureBinding.Data.transform.position.XZ();
        // Stopping resets the press and removes the indicator, so the next press starts fresh.
        if(dirToTarget.magnitude < stoppingDistance || inputJustReleased)
        {
            // close to target --> stop at target
            inputGiven = false;
            inputDownTime = 0f;
            if(targetIndicatorInstance != null)
            {
                targetIndicatorInstance.DestroyImmediate();
                targetIndicatorInstance = null;
            }
            return;
        }

        // input was held
        if(pointerCount != 0)
            inputDownTime += Time.deltaTime;
        
        // Reached only while steering continues; hold time grows only while a pointer is pressed,
        // and active lets the callback report movementDirection.
        active = true;
    }

    private float GetAxisValueCallback(int axisId)
    {
        if(!active)
            return 0f;
        
        // Axis 0 gets the first and axis 1 the second XZ() component; any other id gets 0.
        return axisId switch
        {
            0 => movementDirection.x,
            1 => movementDirection.y,
            _ => 0f
        };
    }
}
