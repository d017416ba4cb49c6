/*
 * Sets a bool RootBinding from parameter 0 and, if configured, resets it when the machine ends.
 * bool.TryParse ignores case, so "True" gives true, while "1" or a missing parameter fails the
 * request.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class BoolBindingInstructionHandler : ABindingInstructionHandler<bool>
    {
        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            if ((instruction.parameters?.Length ?? 0) == 0 || !bool.TryParse(instruction.parameters[0], out var value))
            {
                request.Result = CallResult.Failed;
                return;
            }

            RootBinding.SetImmediate(value);

            // Registered only after a valid value was written, so a failed parse never schedules a
            // reset.
            RegisterBindingReset(context.InstructionMachine);

            request.Result = CallResult.Succeeded;
        }
    }
}
