/*
 * Sets a string RootBinding from parameter 0 and, if configured, resets it to null when the
 * machine ends.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class StringBindingInstructionHandler : ABindingInstructionHandler<string>
    {
        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // With no parameters the binding receives an empty string, which is not the same as
            // the null it is reset to.
            var value = instruction.parameters?.Length >= 1 ? instruction.parameters[0] : "";
            RootBinding.SetImmediate(value);

            RegisterBindingReset(context.InstructionMachine);
            request.Result = CallResult.Succeeded;
        }
    }
}
