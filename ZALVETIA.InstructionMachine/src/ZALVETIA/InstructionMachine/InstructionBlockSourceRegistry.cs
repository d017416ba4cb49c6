/*
 * Process-wide static list of instruction block sources. Sources are added and removed explicitly,
 * and blocks are looked up by name across all of them.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;

namespace ZALVETIA.InstructionMachine
{
	public static class InstructionBlockSourceRegistry
	{
		static readonly List<InstructionBlockSource> instructionBlockSources = new List<InstructionBlockSource>();

		public static void Add(InstructionBlockSource source)
		{
			// Adding a source that is already present only logs a warning.
			if (!instructionBlockSources.AddDistinct(source))
				CSDebug.LogWarning("Tried to add InstructionBlockSource with name " + source.id.Quoted() + " twice.");
		}

		public static void Remove(InstructionBlockSource source)
		{
			instructionBlockSources.Remove(source);
		}

		public static bool TryGetInstructionBlock(string name, out InstructionBlock instructionBlock)
		{
			// Sources are searched in the order they were added, and within a source the first
			// block with an exact, case-sensitive name match wins. A name that is also used in a
			// later source is therefore hidden by the earlier one.
			foreach (var source in instructionBlockSources)
			{
				instructionBlock = source.instructionBlocks.FirstOrDefault(b => b.name == name);
				if (instructionBlock != null)
					return true;
			}

			instructionBlock = null;
			return false;
		}
	}
}
