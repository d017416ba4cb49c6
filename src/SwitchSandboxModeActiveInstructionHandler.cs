/*
 * Conditional jump instruction for the instruction machine. It takes two labels and jumps to the
 * first when the selected construction spot has SandboxModeOn, otherwise to the second. For
 * example, ["on", "off"] with sandbox mode off jumps to "off". A missing spot, a wrong parameter
 * count or an unknown label each logs an error, and the finally block turns the unset result into
 * Failure.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

public class SwitchSandboxModeActiveInstructionHandler : AInstructionHandler
{
    [Injected]
    private IBinding<ConstructionSpot> selectedConstructionSpotBinding;

    [SerializeField]
    private string selectedConstructionSpotBindingName;

    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            // Resolves the binding lazily by name when no instance was injected.
            if (selectedConstructionSpotBinding.IsNull())
            {
                selectedConstructionSpotBinding = Injection.Get<IBinding<ConstructionSpot>>(this, selectedConstructionSpotBindingName);
            }

            if (!selectedConstructionSpotBinding.IsBound)
            {
                CSDebug.LogError($"Not in constructionSpot", this);
                return;
            }

            if (instruction.parameters == null || instruction.parameters.Length != 2)
            {
                CSDebug.LogError("Invalid parameter count", this);
                return;
            }

            string label = selectedConstructionSpotBinding.Data.SandboxModeOn ? instruction.parameters[0] : instruction.parameters[1];

            // Looks the label up in the block currently running.
            if (!context.InstructionBlock.GetLineNumberByLabel(label, out int lineNo))
            {
                CSDebug.LogError($"Label {label.Quoted()} not found in instructionBlock {context.InstructionBlock.name.Quoted()}", this);
                return;
            }

            // Setting Line moves execution to the label's line in the running block.
            context.Line = lineNo;

            request.Result = CallResult.Success;
        }
        finally
        {
            if (request.Result == CallResult.None)
            {
                request.Result = CallResult.Failure;
            }
        }
    }
}
