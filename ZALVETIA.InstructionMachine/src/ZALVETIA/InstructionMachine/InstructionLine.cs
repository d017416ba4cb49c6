/*
 * Holds one CSV row's Block, Label, Instruction and Parameters values, trimmed. A blank block is
 * filled from the previous block name. Any text after the first space of the instruction is split
 * off into a suffix. The line decides whether it is valid for a given set of ignored labels.
 */
using CsvHelper;
using ZALVETIA.Essentials;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.InstructionMachine {
    public class InstructionLine {
        public readonly int line;
        public readonly string block;
        public readonly string label;
        public readonly string instruction;
        public readonly string parameters;
        public readonly string instructionSuffix;

        public bool Valid(HashSet<string> ignoreLabels) {
            return !string.IsNullOrWhiteSpace(instruction) && !IgnoredByLabel(ignoreLabels);
        }

        bool IgnoredByLabel(HashSet<string> ignoreLabels) {
            // A blank label is never ignored. For a non-blank label the set must be non-null, and
            // matching uses the set's own comparer.
            return !string.IsNullOrWhiteSpace(label) && ignoreLabels.Contains(label);
        }

        /// <summary>
        /// previousBlockName defaults to null, so without it a blank Block cell leaves block null.
        /// </summary>
        public InstructionLine(CsvReader csvReader, int line, string previousBlockName = null) {
            this.line = line;
            csvReader.SafeTryGetField("Block", out block);
            csvReader.SafeTryGetField("Label", out label);
            csvReader.SafeTryGetField("Instruction", out instruction);
            csvReader.SafeTryGetField("Parameters", out parameters);

            block = block.Trim();
            if (string.IsNullOrWhiteSpace(block)) {
                block = previousBlockName;
            }
            label = label.Trim();
            instruction = instruction.Trim();
            // Only the first space splits the instruction. For example, "Say hello world" gives
            // instruction "Say" and suffix "hello world". With no space, the suffix stays null.
            var index = instruction.IndexOf(' ');
            if (index != -1) {
                instructionSuffix = instruction.Substring(index + 1);
                instruction = instruction.Substring(0, index);
            }
            parameters = parameters.Trim();
        }

        public override string ToString() {
            return string.Format("Line:{0} | Instruction:{1} | InstructionSuffix:{2}\nBlock:{3}\nLabel:{4}\nParameters:{5}", line,
                instruction.Quoted(), instructionSuffix.Quoted(), block, label, parameters);
        }
    }
}
