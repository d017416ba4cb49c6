/*
 * Loads a named serialized construction into the construction spot held by the selected-spot
 * binding when the instruction machine runs this handler. The binding is resolved by name on first
 * use and reused after that. The handler checks the binding and the parameters before reading the
 * spot, and reports COMPLETE only once the load call has returned.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

/// <summary>
/// Loads the construction named by the first instruction parameter into the selected spot.
/// </summary>
public class ConstructionSpotLoadConstructionInstructionHandler : AInstructionHandler
{
    [Injected] IBinding<ConstructionSpot> selectedConstructionSpotBinding;
    [SerializeField] string selectedConstructionSpotBindingName;

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            if(selectedConstructionSpotBinding.IsNull())
            {
                // Resolves the binding by its configured name when injection left it unset, and
                // keeps it for later executions.
                selectedConstructionSpotBinding = Injection.Get<IBinding<ConstructionSpot>>(this, selectedConstructionSpotBindingName);
            }

            // An unbound binding means no spot is selected, so the handler stops before reading
            // Data.
            if(!selectedConstructionSpotBinding.IsBound)
            {
                CSDebug.LogError("Not in constructionSpot", this);
                return;
            }

            // Parameter 0 is the construction name; other parameters are ignored.
            if(instruction.parameters == null || instruction.parameters.Length == 0)
            {
                CSDebug.LogError("Invalid constructionName", this);
                return;
            }

            var constructionSpot = selectedConstructionSpotBinding.Data;

            var construction = constructionSpot.ConstructionSpotConstructions.GetConstruction(instruction.parameters[0]);

            // A null lookup is treated as a construction name that the spot does not have.
            if(construction == null)
            {
                CSDebug.LogError("Construction with name " + StringHelper.Quoted(instruction.parameters[0]) + " not found in selected constructionSpot", this);
                return;
            }

            // Loads with the spot's own sandbox flag, so the load follows the spot's current mode.
            ConstructionSerializer.RuntimeLoadSerializedConstruction(construction, constructionSpot, constructionSpot.SandboxModeOn);

            // This is the only path that sets COMPLETE; every other exit leaves the result to the
            // finally block.
            request.Result = CallResult.COMPLETE;
        }
        finally
        {
            // Early returns and exceptions turn an unset result into ERROR.
            if(request.Result == CallResult.INCOMPLETE)
            {
                request.Result = CallResult.ERROR;
            }
        }
    }
}
