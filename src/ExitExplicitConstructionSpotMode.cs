/*
 * Instruction handler that moves the selected construction spot back to its recorded initial
 * position and rotation, then completes the instruction. If no spot is bound it logs an error, and
 * the finally block turns the still-incomplete result into ERROR.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

public class ExitExplicitConstructionSpotMode : AInstructionHandler
{
    [Injected] IBinding<ConstructionSpot> selectedConstructionSpotBinding;
    [SerializeField] string selectedConstructionSpotBindingName;

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            // Looked up by the serialized name only when injection has left the field empty.
            if(selectedConstructionSpotBinding.IsNull())
            {
                selectedConstructionSpotBinding = Injection.Get<IBinding<ConstructionSpot>>(this, selectedConstructionSpotBindingName);
            }

            if(!selectedConstructionSpotBinding.IsBound)
            {
                Debug.LogError("Found SelectedConstructionSpotBinding but no data is bound", this);
                return;
            }

            selectedConstructionSpotBinding.Data.transform.position = selectedConstructionSpotBinding.Data.InitialPosition;
            selectedConstructionSpotBinding.Data.transform.rotation = selectedConstructionSpotBinding.Data.InitialRotation;

            request.Result = CallResult.COMPLETE;
        }
        finally
        {
            // Also applies when moving the spot throws, because the result is still INCOMPLETE at
            // that point.
            if(request.Result == CallResult.INCOMPLETE)
            {
                request.Result = CallResult.ERROR;
            }
        }
    }
}
