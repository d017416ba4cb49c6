/*
 * Pairs an identifier with the list of instruction blocks it provides. The registry searches these
 * blocks by name.
 */
using System.Collections.Generic;

namespace ZALVETIA.InstructionMachine
{
	public class InstructionBlockSource
	{
		public readonly string id;
		public readonly List<InstructionBlock> instructionBlocks = new List<InstructionBlock>();

		public InstructionBlockSource(string id, List<InstructionBlock> instructionBlocks)
		{
			this.id = id;
			// The field initializer is replaced by the caller's list, so later changes to that
			// list are seen here.
			this.instructionBlocks = instructionBlocks;
		}

		public override string ToString()
		{
			return $"Id: {id} | ({instructionBlocks.Count} blocks)";
		}
	}
}
