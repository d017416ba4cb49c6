/*
 * Reparents the selected minifigure to the transform that the sibling
 * ParentPlayerToPointOfInterestInstructionHandler returns from GetPreviousParent for it. That
 * sibling is fetched from the same GameObject in AwakeEx, before the base initialization is
 * awaited. The minifigure binding is resolved by name on first use if injection left it empty. The
 * work happens synchronously, and Success is reported in the same call.
 */
using ZALVETIA.InstructionMachine;
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class UnparentPlayerFromPointOfInterestInstructionHandler : AInstructionHandler
    {
        [ZALVETIA.Essentials.Injected] private SelectedMinifigureBinding selectedMinifigureBinding;
        [SerializeField] private string selectedMinifigureBindingName;
        
        private ParentPlayerToPointOfInterestInstructionHandler pointOfInterestInstructionHandler;
        
        private MinifigureAnimatorUpdater Minifigure => selectedMinifigureBinding.Data;
        

        protected override System.Collections.IEnumerable AwakeEx()
        {
            this.pointOfInterestInstructionHandler = GetComponent<ParentPlayerToPointOfInterestInstructionHandler>();

            yield return InitializationBehaviour.WaitAll(base.AwakeEx());
        }

        protected override void Execute (Instruction instruction , InstructionMachine.Request_Instruction request , InstructionMachine.ExecutionContext context )
        {
            // Falls back to a named lookup when injection did not fill the binding.
            if( selectedMinifigureBinding.IsNull() )
            {
                Injection.Get( out selectedMinifigureBinding , this , selectedMinifigureBindingName );
            }
            
            // SetParent with true keeps the figure's world position and rotation while the parent
            // changes; a null parent puts it at the scene root.
            var parent = this.pointOfInterestInstructionHandler.GetPreviousParent( this.Minifigure.transform );
            this.Minifigure.transform.SetParent(parent, true);

            request.Result = CallResult.Success;
        }
    }
}
