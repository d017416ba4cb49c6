/*
 * Instruction handler that adds either a MicroSpot or a DefaultSpot flag to the running
 * instruction machine, depending on the selected construction spot. The binding is resolved by its
 * serialized name the first time injection has left it empty.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

public class EvaluateConstructionSpotFlagInstructionHandler : AInstructionHandler
{
    [Injected] IBinding<ConstructionSpot> selectedConstructionSpotBinding;
    [SerializeField] string selectedConstructionSpotBindingName;

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            if(selectedConstructionSpotBinding.IsNull())
            {
                selectedConstructionSpotBinding = Injection.Get<IBinding<ConstructionSpot>>(this, selectedConstructionSpotBindingName);
            }

            if(!selectedConstructionSpotBinding.IsBound)
            {
                Debug.LogError("Found SelectedConstructionSpotBinding but no data is bound", this);
                return;
            }

            if(selectedConstructionSpotBinding.Data.IsMicroSpot)
            {
                context.InstructionMachine.AddFlag("MicroSpot");
            }
            else
            {
                context.InstructionMachine.AddFlag("DefaultSpot");
            }
            request.Result = CallResult.COMPLETE;
        }
        finally
        {
            // Any exit that leaves the result INCOMPLETE is reported as ERROR. This covers the
            // unbound early return and exceptions thrown while reading the spot or adding the
            // flag.
            if(request.Result == CallResult.INCOMPLETE)
            {
                request.Result = CallResult.ERROR;
            }
        }
    }
}
