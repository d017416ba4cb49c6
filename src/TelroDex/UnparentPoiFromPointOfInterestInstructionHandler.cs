/*
 * Reparents a point of interest, found by Name in the registry, to the transform that the sibling
 * ParentPoiToPointOfInterestInstructionHandler returns from GetPreviousParent for it. That sibling
 * is taken from the same GameObject in AwakeEx. If the name is not found, an error is logged and
 * Result is left unset. Otherwise the parent changes at once and Success is reported.
 */
using System.Collections;
using ZALVETIA.InstructionMachine;
using System.Linq;
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class UnparentPoiFromPointOfInterestInstructionHandler : AInstructionHandler
    {
        private ParentPoiToPointOfInterestInstructionHandler pointOfInterestInstructionHandler;
        
        protected override IEnumerable AwakeEx()
        {
            this.pointOfInterestInstructionHandler = GetComponent<ParentPoiToPointOfInterestInstructionHandler>();

            yield return InitializationBehaviour.WaitAll(base.AwakeEx());
        }

        protected override void Execute (Instruction instruction , InstructionMachine.Request_Instruction request , InstructionMachine.ExecutionContext context )
        {
            var sourcePoiName = instruction.parameters[0];
            var sourcePoi     = Registry<PointOfInterest>.Elements.FirstOrDefault( x => x.Name == sourcePoiName );
            if( sourcePoi == null ) {
                Debug.LogError( $"Could not find PointOfInterest with name {sourcePoiName}" , this );
                return;
            }
            
            // Passing true to SetParent keeps the object's world position and rotation across the
            // parent change.
            var parent = this.pointOfInterestInstructionHandler.GetPreviousParent(sourcePoi.transform);
            sourcePoi.transform.SetParent(parent, true);

            request.Result = CallResult.Success;
        }
    }
}
