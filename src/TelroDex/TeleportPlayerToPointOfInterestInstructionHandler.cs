/*
 * Moves the selected minifigure to a point of interest, or to a child transform under it, and
 * optionally copies that transform's rotation. The point of interest is found by Name in the
 * registry, then by named injection. The minifigure comes from a SelectedMinifigureBinding, which
 * is resolved by name on first use if injection left it unset. The NavMeshAgent and
 * AFrictionCharacterController are switched off around the jump and back on after one yield, and
 * only then is Success reported.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using UnityEngine.AI;

namespace TelroDex
{
    public class TeleportPlayerToPointOfInterestInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// Filled by injection when available; otherwise Execute resolves it through
        /// selectedMinifigureBindingName.
        /// </summary>
        [ZALVETIA.Essentials.Injected] private SelectedMinifigureBinding selectedMinifigureBinding;
        [SerializeField] private string selectedMinifigureBindingName;
        
        /// <summary>
        /// Read again on each use, so it follows whatever the binding holds at that moment.
        /// </summary>
        private MinifigureAnimatorUpdater Minifigure => selectedMinifigureBinding.Data;

        protected override async void Execute ( Instruction instruction , InstructionMachine.Request_Instruction request , InstructionMachine.ExecutionContext context )
        {
            try
            {
                if( selectedMinifigureBinding.IsNull() )
                {
                    Injection.Get( out selectedMinifigureBinding , this , selectedMinifigureBindingName );
                }

                var poiName = instruction.parameters[0];
                var poi     = Registry<PointOfInterest>.Elements.FirstOrDefault( p => p.Name == poiName );
                if( poi == null ) {
                    poi = Injection.Get<IBinding<PointOfInterest>>(this, poiName)?.Data;
                }
                
                if( poi == null ) {
                    CSDebug.LogError($"Could not find PointOfInterest with InjectName {poiName}", this);
                    return;
                }

                Transform pointOfInterestTransform = poi.transform;
                // The second parameter is an optional child path. With slashes, each segment is
                // searched from the result of the previous one: "Seat/Anchor" finds Seat under the
                // POI, then Anchor under Seat. Without slashes a single Find runs on the POI
                // transform.
                if (instruction.parameters.Length > 1 && !string.IsNullOrWhiteSpace(instruction.parameters[1]))
                {
                    var targetTransformPath = instruction.parameters[1];
                    if (targetTransformPath.Contains("/"))
                    {
                        var split = targetTransformPath.Split('/');
                        for (int i = 0; i < split.Length; i++)
                        {
                            pointOfInterestTransform = pointOfInterestTransform.Find(split[i], true);
                        }
                    }
                    else
                    {
                        pointOfInterestTransform = poi.transform.Find(targetTransformPath, true);
                    }
                }

                // Both components are expected on the minifigure; they are fetched before any
                // change so the same instances are re-enabled after the yield.
                var navMeshAgent                                  = this.Minifigure.GetComponent<NavMeshAgent>();
                var characterController = this.Minifigure.GetComponent<AFrictionCharacterController>();
                // Both components are switched off so that neither one pulls the figure back or
                // fights the jump. Both are turned back on later.
                navMeshAgent.enabled = false;
                characterController.enabled = false;

                // Rotation is copied unless the third parameter is "false".
                var copyRotation = true;
                if (instruction.parameters.Length > 2)
                {
                    // ToLower makes the test case-insensitive, so "False" also keeps the figure's
                    // current rotation.
                    copyRotation = instruction.parameters[2].ToLower() != "false";
                }

                // Position and rotation are applied in world space.
                this.Minifigure.transform.position = pointOfInterestTransform.position;
                if (copyRotation)
                {
                    this.Minifigure.transform.rotation = pointOfInterestTransform.rotation;
                }

                // One frame passes before the agent and the controller are turned back on, so they
                // resume from the new position.
                await Task.Yield();
                navMeshAgent.enabled = true;
                characterController.enabled = true;
                request.Result = CallResult.Success;
            }
            finally
            {
                // A failed lookup returns before Result is set, and so does any run that stops
                // before the end; in both cases the result becomes Cancelled.
                if (request.Result == default(CallResult))
                {
                    request.Result = CallResult.Cancelled;
                }
            }
        }
    }
}
