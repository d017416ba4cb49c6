/*
 * Instruction handler that does nothing except mark its instruction complete immediately.
 */
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

public class EnterExplicitConstructionSpotMode : AInstructionHandler
{
    protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        request.Result = CallResult.COMPLETE;
    }
}
