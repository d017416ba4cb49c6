/*
 * Points a point of interest's rotate-towards binding at another point of interest and, by
 * default, waits until that rotation reports its end. Parameters are read by position: source
 * name, target name, optional child path under the target, rotation time, an immediate flag and a
 * wait flag. Source and target are looked up first in the point-of-interest registry by Name and
 * then through named injection. The wait polls a local flag that the binding's RotateTowardsEnded
 * event sets. The finally block removes that handler and turns an unset result into Cancelled.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.InstructionMachine;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class SetPOILookAtTargetInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// Source name used when the first parameter is blank or whitespace.
        /// </summary>
        [SerializeField] private string minifigurePoiName = "Minifigure_Player";
        /// <summary>
        /// Target name used when the second parameter is blank; a target of "null" is handled
        /// separately below.
        /// </summary>
        [SerializeField] private string currentSelectedPoiName = "SelectedPointOfInterest";

        protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            RotateTowardsLookAtTargetRootBinding sourceLookAtTargetBinding = null;
            // Set by OnRotateTowardsEnded and polled by the wait loop; the event's cancelled
            // argument is not read, so a cancelled rotation also ends the wait.
            var ended = false;

            void OnRotateTowardsEnded(PointOfInterest poi, bool cancelled)
            {
                ended = true;
            }

            try
            {
                // Parameters 0 and 1 are indexed without a length check, so at least two are
                // required; later ones are optional and gated on this count.
                var parameterCount = instruction.parameters.Length;

                var sourcePoiName = instruction.parameters[0];
                if (string.IsNullOrWhiteSpace(sourcePoiName))
                {
                    sourcePoiName = minifigurePoiName;
                }

                var sourcePoi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == sourcePoiName);
                if (sourcePoi == null)
                {
                    sourcePoi = Injection.Get<IBinding<PointOfInterest>>(this, sourcePoiName)?.Data;
                }
                
                if (sourcePoi == null)
                {
                    CSDebug.LogError($"Could not find Source-Poi with InjectName {sourcePoiName}", this);
                    return;
                }
                
                sourceLookAtTargetBinding = Injection.Get<RotateTowardsLookAtTargetRootBinding>(sourcePoi);
                
                if (sourceLookAtTargetBinding == null)
                {
                    CSDebug.LogError($"Could not find RotateTowardsLookAtTargetRootBinding on {sourcePoiName}", this);
                    return;
                }
                
                var targetPoiName = instruction.parameters[1];
                PointOfInterest targetPoi = null;
                Transform desiredLookDirection = null;
                
                
                if (string.IsNullOrWhiteSpace(targetPoiName))
                {
                    targetPoiName = currentSelectedPoiName;
                }

                // A target of "null" in any casing leaves both targetPoi and desiredLookDirection
                // null, and those nulls are what SetImmediate receives below.
                if (targetPoiName.ToLowerInvariant() != "null")
                {
                    targetPoi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == targetPoiName);
                    if (targetPoi == null)
                    {
                        targetPoi = Injection.Get<IBinding<PointOfInterest>>(this, targetPoiName)?.Data;
                    }

                    if (targetPoi == null)
                    {
                        CSDebug.LogError($"Could not find Target-Poi with InjectName {targetPoiName}", this);
                        return;
                    }
                    
                    if (parameterCount > 2)
                    {
                        var targetTransformPath = instruction.parameters[2];
                        if (!string.IsNullOrWhiteSpace(targetTransformPath))
                        {
                            desiredLookDirection = targetPoi.transform.Find(targetTransformPath, true);
                        }
                    }

                    // No path, a blank path or a path that Find does not resolve all fall back to
                    // the target's own transform.
                    if (desiredLookDirection == null)
                    {
                        desiredLookDirection = targetPoi.transform;
                    }
                }

                // -1 is kept when the fourth parameter is absent or does not parse; invariant
                // culture means "0.5" parses the same whatever the machine's locale.
                var rotationTime = -1f;
                if (parameterCount > 3 && float.TryParse(instruction.parameters[3], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var result))
                {
                    rotationTime = result;
                }

                // Waiting is the default and is off only when a sixth parameter exists and is not
                // "true" in any casing. Example: ["", "Door", "", "0.5"] has four parameters, so
                // it uses the minifigure source, Door's root transform, time 0.5, the
                // three-argument SetImmediate, and it waits.
                var waitForRotation = parameterCount < 6 || instruction.parameters[5].ToLowerInvariant() == "true";

                if (waitForRotation)
                {
                    // Attached before SetImmediate so an end event raised during that call still
                    // sets the flag.
                    sourceLookAtTargetBinding.RotateTowardsEnded += OnRotateTowardsEnded;
                }

                if (parameterCount > 4)
                {
                    var immediate = instruction.parameters[4].ToLowerInvariant() == "true";
                    if (immediate)
                    {
                        // With a fifth parameter of "true", the look target is cleared with
                        // Set(null) once the whole instruction machine ends, and the handler
                        // removes itself so it runs only once.
                        void OnInstructionMachineEnded(InstructionMachine machine, bool machineResult)
                        {
                            if( !sourceLookAtTargetBinding.IsNull() )
                            {
                                sourceLookAtTargetBinding.Set(null);
                            }

                            machine.Ended -= OnInstructionMachineEnded;
                        }

                        context.InstructionMachine.Ended += OnInstructionMachineEnded;
                    }
                    
                    sourceLookAtTargetBinding.SetImmediate(targetPoi, rotationTime, immediate, desiredLookDirection);
                }
                else
                {
                    sourceLookAtTargetBinding.SetImmediate(targetPoi, rotationTime, desiredLookDirection);
                }

                if (!waitForRotation)
                {
                    request.Result = CallResult.Success;
                    return;
                }

                // Checks cancellation and the ended flag after each Task.Yield; whichever comes
                // first ends the loop.
                while (!request.CancellationToken.IsCancellationRequested && !ended)
                {
                    await Task.Yield();
                }

                // Cancellation takes precedence even if the rotation has also ended.
                request.Result = request.CancellationToken.IsCancellationRequested ? CallResult.Cancelled : CallResult.Success;
            }
            finally
            {
                // The binding is still null when a lookup failed before it was assigned, so the
                // handler is removed only when a binding was found.
                if (!sourceLookAtTargetBinding.IsNull())
                {
                    sourceLookAtTargetBinding.RotateTowardsEnded -= OnRotateTowardsEnded;
                }

                // Each early return above logs an error and leaves Result unset, so it is reported
                // here as Cancelled.
                if (request.Result == default(CallResult))
                {
                    request.Result = CallResult.Cancelled;
                }
            }
        }
    }
}
