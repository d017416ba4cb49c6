/*
 * Groups parsed instruction lines into named blocks by their block field. Lines keep their order
 * within each block. The context string is used only in the error message.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
	public static class InstructionBlockExtractor
	{
		public static List<InstructionBlock> ExtractInstructionBlocks(string context, List<InstructionLine> instructionBlockLines)
		{
			var d = new Dictionary<string, List<InstructionLine>>();
			foreach (var x in instructionBlockLines)
			{
				var blockName = x.block;
				if (string.IsNullOrEmpty(blockName))
				{
					Debug.LogError($"Instruction line {x.ToString().Quoted()} without block in line {x.line} in {context}!");
					// Stops reading at the first line that has no block. Lines after it are not
					// grouped, but blocks built so far are still returned.
					break;
				}

				if (!d.TryGetValue(blockName, out var l))
					d.Add(blockName, l = new List<InstructionLine>());

				l.Add(x);
			}

			// Each group holds at least one line once it is created, so the Count filter keeps
			// every block.
			return d.Where(x => x.Value.Count > 0).Select(x => new InstructionBlock(x.Key, x.Value)).ToList();
		}
	}
}
