/*
 * Moves one registered point of interest onto another, or onto a child transform of the target,
 * and optionally copies the rotation. Both are looked up by Name in the registry only. If either
 * is missing, an error is logged and Result is left for the finally block. Any NavMeshAgent or
 * AFrictionCharacterController on the moved object is disabled for the jump and re-enabled after
 * one yield.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using UnityEngine.AI;

namespace TelroDex
{
    public class TeleportPoiToPointOfInterestInstructionHandler : AInstructionHandler
    {
        protected override async void Execute ( Instruction instruction , InstructionMachine.Request_Instruction request , InstructionMachine.ExecutionContext context )
        {
            try
            {
                // The first parameter names the object that moves and the second names the
                // destination; both must be present.
                var sourcePoiName = instruction.parameters[0];
                var sourcePoi     = Registry<PointOfInterest>.Elements.FirstOrDefault( x => x.Name == sourcePoiName );
                if( sourcePoi == null ) {
                    Debug.LogError( $"Could not find PointOfInterest with name {sourcePoiName}" , this );
                    return;
                }

                var targetPoiName = instruction.parameters[1];
                var targetPoi     = Registry<PointOfInterest>.Elements.FirstOrDefault( p => p.Name == targetPoiName );
                if( targetPoi == null ) {
                    Debug.LogError( $"Could not find PointOfInterest with name {targetPoiName}" , this );
                    return;
                }
                
                Transform targetPoiTransform = targetPoi.transform;
                // The third parameter is passed whole to Find, with no splitting on slashes.
                if (instruction.parameters.Length > 2 && !string.IsNullOrWhiteSpace(instruction.parameters[2]))
                {
                    targetPoiTransform = targetPoi.transform.Find(instruction.parameters[2], true);
                }

                // The components are read from the source that actually moves. Each one is
                // toggled only if it exists.
                var navMeshAgent = sourcePoi.GetComponent<NavMeshAgent>();
                var characterController = sourcePoi.GetComponent<AFrictionCharacterController>();
                if( navMeshAgent != null )
                {
                    navMeshAgent.enabled = false;
                }

                if( characterController != null )
                {
                    characterController.enabled = false;
                }

                var copyRotation = true;
                if (instruction.parameters.Length > 3)
                {
                    // A fourth parameter of "false" in any casing keeps the source's rotation; any
                    // other value, or no fourth parameter, copies the target's rotation.
                    copyRotation = instruction.parameters[3].ToLower() != "false";
                }

                // The target transform's world-space position and rotation are applied.
                sourcePoi.transform.position = targetPoiTransform.position;
                if (copyRotation)
                {
                    sourcePoi.transform.rotation = targetPoiTransform.rotation;
                }

                // One frame passes before the agent and the controller are turned back on.
                await Task.Yield();
                if( navMeshAgent != null )
                {
                    navMeshAgent.enabled = true;
                }
                if( characterController != null )
                {
                    characterController.enabled = true;
                }
                
                request.Result = CallResult.Success;
            }
            finally
            {
                // Lookups that fail return before Result is set, so they are reported as
                // Cancelled.
                if (request.Result == default(CallResult))
                {
                    request.Result = CallResult.Cancelled;
                }
            }
        }
    }
}
