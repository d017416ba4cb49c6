/*
 * Removes all world UI text through WorldUIHandler.ClearAll, using the service that AwakeEx
 * obtains.
 */
using System.Collections;
using ZALVETIA.Essentials;

namespace ZALVETIA.InstructionMachine
{
    public class WorldUITextInstructionHandler_Clear : AInstructionHandler
    {
        [Injected] WorldUIHandler worldUIHandler;

        protected override IEnumerable AwakeEx()
        {
            return WaitAll(base.AwakeEx(),
                GetService(out worldUIHandler));
        }

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // No parameters are read, so any arguments on the instruction are ignored.
            worldUIHandler.ClearAll();
            request.Result = CallResult.SUCCESS;
        }
    }
}
