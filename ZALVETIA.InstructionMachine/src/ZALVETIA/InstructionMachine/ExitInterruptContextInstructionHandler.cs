/*
 * Leaves the machine's current interrupt context and always reports success.
 */
using ZALVETIA.Essentials;
using UnityEngine.Assertions;

namespace ZALVETIA.InstructionMachine
{
    public class ExitInterruptContextInstructionHandler : AInstructionHandler
    {
        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                context.InstructionMachine.ExitInterruptContext();
            }
            finally
            {
                // Succeeded is set even if ExitInterruptContext throws, though the exception still
                // propagates.
                request.Result = CallResult.Succeeded;
            }
        }
    }
}
