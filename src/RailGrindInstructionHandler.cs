/*
 * Moves the selected minifigure along a spline found on a point of interest, one step per loop
 * pass, as an asynchronous instruction. Execute resolves the minifigure and skill-sequence
 * bindings, takes the point of interest from the first instruction parameter or an injected
 * binding, and reads the travel direction from the second parameter. Each pass advances a distance
 * counter, publishes the matching position to the spline's position binding, places and rotates
 * the figure, and raises flags on the instruction machine near and at the end. After the spline
 * ends it slides the figure over the ground plane through the overshoot and writes the exit
 * direction into the character controller's move vector.
 */
using ZALVETIA.InstructionMachine;
using ZALVETIA.Essentials.States;
using SwissArmySpline;
using ZALVETIA.Essentials;
using System.Linq;
using UnityEngine;
using ZALVETIA.Essentials.Math;
using System.Threading.Tasks;
using System.Reflection;
using TelroDex;
using System;

public class RailGrindInstructionHandler : AInstructionHandler
{
    /// <summary>
    /// Reflection handle to the controller's "moveVector" field, written once at the end of Execute
    /// with the horizontal exit direction.
    /// </summary>
    static FieldInfo AFrictionCharacterControllerMoveVector = typeof(AFrictionCharacterController).GetField("moveVector", false).field;
    static MethodInfo FrictionCharacterController_UpdateUpdateFunction = typeof(FrictionCharacterController_Update).GetMethod("Update", false).method;

    /// <summary>
    /// Used when enterDirection is 1: subtracted from the spline length to get the distance at
    /// which RailEndAniTrigger is raised.
    /// </summary>
    [SerializeField]
    [Tooltip("How much units before end of spline to return. Only when enterDirection is 0")]
    private float bottomEndThreshold = 20;

    /// <summary>
    /// Used when enterDirection is 0, in the same way as bottomEndThreshold.
    /// </summary>
    [SerializeField]
    [Tooltip("How much units before end of spline to return. Only when enterDirection is 1")]
    private float topEndThreshold = 20;

	/// <summary>
	/// If not injected, Execute looks this up by the name below and throws when it is still null;
	/// the same holds for sequenceDuringSkillUseBinding.
	/// </summary>
	[Injected]
	private SelectedMinifigureBinding selectedMinifigureBinding;
    [SerializeField]
    private string selectedMinifigureBindingName;

	/// <summary>
	/// Only consulted when no registered point of interest matches the requested name; it is looked
	/// up by selectedPointOfInterestName.
	/// </summary>
	[Injected]
	private IBinding<TelroDex.PointOfInterest> selectedPointOfInterest;
    [SerializeField]
    private string selectedPointOfInterestName;

	/// <summary>
	/// Set true before the ride starts and false once the figure has stopped moving.
	/// </summary>
	[Injected]
	private RootBinding<bool> sequenceDuringSkillUseBinding;
    [SerializeField]
    private string sequenceDuringSkillUseBindingName;

    /// <summary>
    /// Travel speed along the spline; multiplied by roationSmoothDampTime it also gives the
    /// look-ahead distance, e.g. 100 * 0.2 = 20 units.
    /// </summary>
    [SerializeField]
    private float splineUnitsPerSecond = 100;
    [SerializeField]
    private float roationSmoothDampTime = 0.2f;
    /// <summary>
    /// Extra distance the counter may run past the spline end; what is left of it after the loop is
    /// travelled off the spline.
    /// </summary>
    [SerializeField]
    private float overshootDistance = 35;

    /// <summary>
    /// async void, so the caller learns the outcome only through request.Result; every return
    /// before Success is set ends as Aborted through the finally block.
    /// </summary>
    protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
		StateManager stateManager = null;
		// The "OnRail" state is set in the try and reset in the finally, so it returns to False on
		// every exit, including exceptions.
		StateManager.GetManagerForLayer("OnRail", ref stateManager);

        try
        {
			stateManager.Set("OnRail", "True");

			if(selectedMinifigureBinding.IsNull())
			{
				Injection.Get(out selectedMinifigureBinding, this, selectedMinifigureBindingName, false);
				if(selectedMinifigureBinding.IsNull())
				{
					throw new NullReferenceException("selectedMinifigureBinding is null");
				}
			}

			if(sequenceDuringSkillUseBinding.IsNull())
			{
				Injection.Get(out sequenceDuringSkillUseBinding, this, sequenceDuringSkillUseBindingName, false);
				if(sequenceDuringSkillUseBinding.IsNull())
				{
					throw new NullReferenceException("sequenceDuringSkillUseBinding is null");
				}
			}

			// A blank or missing first parameter falls back to the configured point-of-interest
			// name.
			string poiName = instruction.parameters?[0];
            if(string.IsNullOrWhiteSpace(poiName))
            {
                poiName = this.selectedPointOfInterestName;
            }

            // First match by Name in the registry; when none matches, the injected binding's data
            // is used instead.
            var poi = Registry<TelroDex.PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
            if(poi == null)
            {
                this.selectedPointOfInterest = Injection.Get<IBinding<TelroDex.PointOfInterest>>(this, selectedPointOfInterestName, false);
                if(this.selectedPointOfInterest == null)
                {
                    Debug.LogError($"Could not find PointOfInterest with Name {this.selectedPointOfInterestName}", this);
                    return;
                }
                else if(!this.selectedPointOfInterest.IsBound)
                {
                    Debug.LogError($"Found SelectedPointOfInterestBinding with InjectName {this.selectedPointOfInterestName} but no data is bound", this);
                    return;
                }
                poi = this.selectedPointOfInterest.Data;
            }

            // The fallback binding can be bound yet hold null data, which this check catches.
            if(poi == null)
            {
                Debug.LogError($"Could not find PointOfInterest with Name {poiName}", this);
                return;
            }

            var curveTools = poi.GetComponentInChildren<SAS_CurveTools>();
            if(curveTools == null)
            {
                Debug.LogError($"Could not find spline on PointOfInterest {poi.Name.Quoted()}", this);
                return;
            }

            // The position binding is fetched from the spline's own scope by a fixed name.
            var playerPositionOnSplineBinding = (FloatDefaultValueRootBinding)Injection.Get(curveTools, typeof(FloatDefaultValueRootBinding), "PlayerPositionOnSplineBinding", false);

            string enterDirectionParameter = instruction.parameters?[1];
            // Blank gives 0, which rides from spline start to end; 1 rides from end to start.
            var enterDirection = string.IsNullOrWhiteSpace(enterDirectionParameter) ? 0 : enterDirectionParameter.Int();

            if(enterDirection != 0 && enterDirection != 1)
            {
                Debug.LogError($"Invalid enterDirection", this);
                return;
            }

            this.sequenceDuringSkillUseBinding.SetImmediate(true);

            Vector3 splineUp = default(Vector3);
            Vector3 lookAheadPoint = default(Vector3);

            var distDriven = 0f;
            // Example: length 200, enterDirection 0, topEndThreshold 20 gives 180, so
            // RailEndAniTrigger fires once the counter passes 180.
            var returnStartDist = curveTools.totalLength - (enterDirection == 0 ? this.topEndThreshold : this.bottomEndThreshold);

            var minifigure = this.selectedMinifigureBinding.Data;
            var direction = default(Vector3);
            // Success is set only here, after all checks have passed.
            request.Result = CallResult.Success;

            var aniTriggerSet = false;

            var rotationVelocity = Quaternion.identity;            
            var splinePoint = default(Vector3);

            // distDriven always counts up from 0; the direction is applied when it is mapped to a
            // spline distance.
            while(distDriven < curveTools.totalLength)
            {
                var travelDist = this.splineUnitsPerSecond * Time.deltaTime;

                // The target lies beyond the end, so a step can pass it: length 200, counter 198
                // and a step of 5 give 203, and the loop breaks after that pass.
                distDriven = Mathf.MoveTowards(distDriven, curveTools.totalLength + this.overshootDistance, travelDist);

                if(enterDirection == 0)
                {
                    // The published position is clamped to 0..length even while the counter
                    // overshoots.
                    playerPositionOnSplineBinding.SetImmediate(Mathf.Min(Mathf.Max(0, distDriven), curveTools.totalLength));
                }
                else
                {
                    // For direction 1 the published position runs from length down to 0.
                    playerPositionOnSplineBinding.SetImmediate(Mathf.Max(Mathf.Min(curveTools.totalLength, curveTools.totalLength - distDriven), 0));
                }
                
                // aniTriggerSet keeps the flag to a single raise per ride.
                if(distDriven > returnStartDist && !aniTriggerSet)
                {
                    context.InstructionMachine.AddFlag("RailEndAniTrigger");
                    aniTriggerSet = true;
                }

                var dist = enterDirection == 1 ? (curveTools.totalLength - distDriven) : distDriven;
                // Fills splineUp with the up vector; direction is refreshed by the look-ahead
                // sample when smoothing is on.
                splinePoint = curveTools.GetPointSimple(dist, true, ref splineUp, false, ref direction);

                // approximate the direction using information from a future point if dampTime > 0
                {
                    if(this.roationSmoothDampTime > 0)
                    {
                        // Sampling this far ahead lets the direction turn before the figure
                        // reaches a bend.
                        var rotationDelta = this.splineUnitsPerSecond * this.roationSmoothDampTime;

                        curveTools.GetPointSimple(
                            enterDirection == 1 ? (curveTools.totalLength - distDriven - rotationDelta) : (distDriven + rotationDelta), 
                            false, 
                            ref lookAheadPoint,
                            true,
                            ref direction
                        );
                    }
                }
                
                // Past the end, the spline point is extended horizontally along the exit direction
                // by the excess, e.g. 3 units at counter 203 and length 200; y is zeroed so height
                // stays at the end point.
                if(distDriven >= curveTools.totalLength)
                {
                    var cappedDist = distDriven - curveTools.totalLength;
                    Vector3 distMovementVector = (enterDirection == 1 ? -direction : direction) * cappedDist;
                    distMovementVector.y = 0;
                    splinePoint += distMovementVector;
                }
                // Blends onto the rail: at counter 25 the figure moves 25% of the way to the
                // spline point each pass; from 100 onward it snaps to it.
                minifigure.transform.position = Vector3.Lerp(minifigure.transform.position, splinePoint, Mathf.Clamp01(Mathf.InverseLerp(0, 100, distDriven)));

                const float angleLerpDist = 40;
                if(distDriven < angleLerpDist || distDriven > curveTools.totalLength - angleLerpDist)
                {
                    // for x amount dist from start/end, the aligning rotation will lerp from going directly forward of the spline to aligning to the spline
                    // hooking onto and off the spline will thus be more seamless
                    const float angleLerpStart = 20;

                    const float angleLerpEnd = 40;
                    // Distance to the nearer end, e.g. 30 gives factor 0.5, halfway between the
                    // yaw-only rotation and the full spline rotation; below 20 only yaw is
                    // applied.
                    var triggeringDist = distDriven < angleLerpDist ? distDriven : curveTools.totalLength - distDriven;
                    var angleLerpFactor = Mathf.InverseLerp(angleLerpStart, angleLerpEnd, triggeringDist);

                    var finalRotation = Quaternion.LookRotation(enterDirection == 1 ? (-direction) : (direction), splineUp);
                    var finalEulerAngles = finalRotation.eulerAngles;
                    finalEulerAngles.x = 0;
                    finalEulerAngles.z = 0;

                    minifigure.transform.rotation = Quaternion.Lerp(Quaternion.Euler(finalEulerAngles), finalRotation, angleLerpFactor);
                }
                else
                {
                    // Between the end zones, rotation either follows the spline direction directly
                    // or is smoothed, with rotationVelocity carried across passes.
                    if(this.roationSmoothDampTime <= 0)
                    {
                        minifigure.transform.rotation = Quaternion.LookRotation(enterDirection == 1 ? -direction : direction, splineUp);
                    }
                    else
                    {
                        minifigure.transform.rotation = QuaternionUtil.SmoothDamp(
                            minifigure.transform.rotation, 
                            Quaternion.LookRotation(enterDirection == 1 ? -direction : direction, splineUp), 
                            ref rotationVelocity, 
                            this.roationSmoothDampTime
                        );
                    }
                }
                
                // Breaking before the yield keeps the last pass's splinePoint and direction for
                // the slide below.
                if(distDriven >= curveTools.totalLength)
                {
                    break;
                }

                await Task.Yield();
            }

            var stoppedMovementManually = false;
            // Overshoot still to travel, e.g. 35 - (203 - 200) = 32; at 0.1 or less the slide is
            // skipped and RailEnd is raised at once.
            var overshootingDist = this.overshootDistance - (distDriven - curveTools.totalLength);
            if(overshootingDist <= 0.1f)
            {
                stoppedMovementManually = true;
                context.InstructionMachine.AddFlag("RailEnd");
            }
            else
            {
                // The slide target is the last spline point moved horizontally by the remaining
                // overshoot.
                var movementDirection = (enterDirection == 1 ? -direction : direction) * overshootingDist;
                movementDirection.y = 0;
                splinePoint += movementDirection;

                var dist = Vector3.Distance(minifigure.transform.position, splinePoint);
                var travelDist = this.splineUnitsPerSecond * Time.deltaTime;

                // If the target is already within one step, RailEnd is raised before the slide.
                if(dist < travelDist)
                {
                    stoppedMovementManually = true;
                    context.InstructionMachine.AddFlag("RailEnd");
                }

                // The first distance is measured in 3D, later ones only in XZ, so height
                // differences do not keep the loop running.
                while(dist > 0.1f)
                {
                    await Task.Yield();
                    travelDist = this.splineUnitsPerSecond * Time.deltaTime;

                    // RailEnd is raised once the target is within two steps, so the flag comes
                    // slightly before arrival.
                    if(dist < 2*travelDist && !stoppedMovementManually)
                    {
                        stoppedMovementManually = true;
                        context.InstructionMachine.AddFlag("RailEnd");
                    }
                    
                    minifigure.transform.position = Vector3.MoveTowards(minifigure.transform.position, splinePoint, travelDist);
                    dist = Vector2.Distance(minifigure.transform.position.XZ(), splinePoint.XZ());
                }
            }
            
            // Ensures RailEnd is raised exactly once even when the slide loop never ran.
            if(!stoppedMovementManually)
            {
                context.InstructionMachine.AddFlag("RailEnd");
            }

			this.sequenceDuringSkillUseBinding.SetImmediate(false);
            
            var f_AFCC = minifigure.GetComponent<AFrictionCharacterController>();
            
            // The exit direction is flipped for direction 1 and reduced to XZ before it is written
            // through reflection.
            AFrictionCharacterControllerMoveVector.SetValue(f_AFCC, (enterDirection == 1 ? -direction : direction).XZ());
        }
        finally
        {
			stateManager.Set("OnRail", "False");

			// Any outcome still unset here, from an early return or an exception, is reported as
			// Aborted.
			if(request.Result == default(CallResult))
			{
				request.Result = CallResult.Aborted;
			}
        }
    }
}
