/*
 * Turns the selected minifigure to match the rotation of a named child transform under a point of
 * interest, either instantly or at a constant angular speed across frames. The instruction
 * parameters are the point of interest name, the child path, and a duration in seconds. The point
 * of interest is looked up by name in the registry first, then through an injected binding. The
 * method is async void and yields once per iteration until it reaches the target or the request is
 * cancelled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.InstructionMachine;
using UnityEngine;

namespace TelroDex
{
    public class LerpPlayerRotationToPointOfInterestInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// Resolved lazily on first execution when still null, using the serialized binding name
        /// below.
        /// </summary>
        [Injected]
        private SelectedMinifigureBinding selectedMinifigureBinding;

        [SerializeField]
        private string selectedMinifigureBindingName;

        /// <summary>
        /// Read through the binding on every access rather than cached, so each frame of the loop
        /// uses the binding's current data.
        /// </summary>
        private MinifigureAnimatorUpdater Minifigure => selectedMinifigureBinding.Data;

        protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                if (selectedMinifigureBinding.IsNull()) Injection.Get(out selectedMinifigureBinding, this, selectedMinifigureBindingName);

                var poiName = instruction.parameters[0];
                // A registry match by Name wins over the injected binding; when names repeat,
                // FirstOrDefault takes the first registered match.
                var poi= Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
                if (poi is null)
                {
                    poi = Injection.Get<IBinding<PointOfInterest>>(this, poiName)?.Data;
                }
                if (poi == null)
                {
                    Debug.LogError($"Could not find PointOfInterest with InjectName {poiName}", this);
                    return;
                }
                var targetTransform = poi.transform.Find(instruction.parameters[1], true);
                // Invariant culture makes "0.5" parse the same on every device locale; a malformed
                // value throws, and the finally block then reports error.
                var duration = float.Parse(instruction.parameters[2], System.Globalization.CultureInfo.InvariantCulture);
                // A duration of zero snaps the rotation and returns with a successful result.
                if (duration == 0)
                {
                    Minifigure.transform.rotation = targetTransform.rotation;
                    request.Result = CallResult.success;
                    return;
                }

                // The third parameter is a duration in seconds, not degrees per second: 90 degrees
                // over a duration of 2 gives 45 degrees per second.
                var degreesPerSecond = Quaternion.Angle(Minifigure.transform.rotation, targetTransform.rotation) / duration;
                // The rotation advances from this local copy, so each step continues from the
                // previous frame's value.
                var currentRotation = Minifigure.transform.rotation;
                // Cancellation leaves the loop with no result set, which the finally block reports
                // as error.
                while (!request.CancellationToken.IsCancellationRequested)
                {
                    // RotateTowards never overshoots, so the last step lands exactly on the
                    // target; at 45 degrees per second and 0.02 s frames each step is 0.9 degrees.
                    currentRotation = Quaternion.RotateTowards(currentRotation, targetTransform.rotation, degreesPerSecond * Time.deltaTime);

                    Minifigure.transform.rotation = currentRotation;

                    if (currentRotation == targetTransform.rotation)
                    {
                        request.Result = CallResult.success;
                        return;
                    }

                    // Hands control back so the next iteration runs on a later update with a fresh
                    // Time.deltaTime.
                    await Task.Yield();
                }
            }
            finally
            {
                // Early returns, cancellation and exceptions all leave the result neutral; only
                // those become error, and an explicit success is kept.
                if (request.Result == CallResult.neutral)
                    request.Result = CallResult.error;
            }
        }
    }
}
