/*
 * Clears the flags through the instruction machine and always succeeds. Any instruction parameters
 * are ignored.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.InstructionMachine
{
    public class ClearFlagsInstructionHandler : AInstructionHandler
    {
        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            context.InstructionMachine.ClearFlags();
            request.Result = CallResult.Succeeded;
        }
    }
}
