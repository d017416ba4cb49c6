/*
 * Moves, turns and scales the selected minifigure toward a named child transform of a point of
 * interest over a duration in seconds, or snaps it there when the duration is zero. The point of
 * interest is found by registry name, with an injected binding as fallback. Each frame advances
 * position, rotation and scale by one shared step. The loop stops once the reduced offset is
 * within 0.1, then snaps all three values to the target. The finally block turns any still-neutral
 * result into an error.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.InstructionMachine;
using UnityEngine;

namespace TelroDex
{
    public class LerpPlayerTransformToPointOfInterestInstructionHandler : AInstructionHandler
    {
        [Injected]
        private SelectedMinifigureBinding selectedMinifigureBinding;

        [SerializeField]
        private string selectedMinifigureBindingName;

        private MinifigureAnimatorUpdater Minifigure => selectedMinifigureBinding.Data;
        
        protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                if (selectedMinifigureBinding.IsNull()) Injection.Get(out selectedMinifigureBinding, this, selectedMinifigureBindingName);

                var poiName = instruction.parameters[0];
                var poi= Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
                if (poi is null)
                {
                    poi = Injection.Get<IBinding<PointOfInterest>>(this, poiName)?.Data;
                }
                if (poi == null)
                {
                    $"Could not find PointOfInterest with InjectName {poiName}".LogError(this);
                    return;
                }

                var targetTransform = poi.transform.Find(instruction.parameters[1], true);
                // Parsed with the invariant culture so the decimal separator does not depend on
                // locale; a bad value throws and ends as error.
                var duration = float.Parse(instruction.parameters[2], System.Globalization.CultureInfo.InvariantCulture);
                // Zero snaps position, rotation and scale and returns with a success result.
                if (duration == 0)
                {
                    Minifigure.transform.position = targetTransform.position;
                    Minifigure.transform.rotation = targetTransform.rotation;
                    Minifigure.transform.localScale = targetTransform.localScale;
                    request.Result = CallResult.success;
                    return;
                }

                // Position and rotation are tracked in locals, while scale is read back from the
                // transform each frame.
                var currentPosition = Minifigure.transform.position;
                var currentRotation = Minifigure.transform.rotation;
                // The parameter is a duration: 4 units over 2 seconds moves 2 units per second.
                var unitsPerSecond = Vector3.Distance(currentPosition, targetTransform.position) / duration;
                while (!request.CancellationToken.IsCancellationRequested)
                {
                    // One step value drives all three moves: position takes it as units, rotation
                    // as degrees, scale as units. Only position is tied to the duration.
                    float deltaSpeed = unitsPerSecond * Time.deltaTime;
                    currentPosition = Vector3.MoveTowards(currentPosition, targetTransform.position, deltaSpeed);
                    Minifigure.transform.position = currentPosition;
                    currentRotation = Quaternion.RotateTowards(currentRotation, targetTransform.rotation, deltaSpeed);
                    Minifigure.transform.rotation = currentRotation;
                    Minifigure.transform.localScale = Vector3.MoveTowards(Minifigure.transform.localScale, targetTransform.localScale, deltaSpeed);
                    // The offset to the target passes through Vector3Helper.XZ before its length
                    // is compared with 0.1.
                    var targetPositionXZ = Vector3Helper.XZ(currentPosition - targetTransform.position);
                    // At 2 units per second and 0.02 s frames, each step is 0.04, so the loop ends
                    // within 0.1 of the target and the snap below covers the rest.
                    if (targetPositionXZ.magnitude <= 0.1f) break;
                    
                    await Task.Yield();
                }
                // Reached after the break and also after cancellation, so a cancelled request
                // still snaps to the target and reports success.
                Minifigure.transform.position = targetTransform.transform.position;
                Minifigure.transform.rotation = targetTransform.rotation;
                Minifigure.transform.localScale = targetTransform.localScale;
                request.Result = CallResult.success;
            }
            finally
            {
                if (request.Result == CallResult.neutral)
                    request.Result = CallResult.error;
            }
        }
    }
}
