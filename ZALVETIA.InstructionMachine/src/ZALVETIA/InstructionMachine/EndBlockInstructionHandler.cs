/*
 * Ends the current block early by moving the line pointer past its last line and succeeding.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.InstructionMachine
{
	public class EndBlockInstructionHandler : AInstructionHandler
	{
		protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
		{
			// For a block of 5 lines, Line becomes 6, beyond the block's line count.
			context.Line = context.InstructionBlock.count + 1;
			request.Result = CallResult.Succeeded;
		}
	}
}
