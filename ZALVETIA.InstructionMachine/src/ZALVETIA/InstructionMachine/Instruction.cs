/*
 * Holds one parsed instruction line (its line number, label, instruction name, suffix and
 * parameters) and prints it in a readable form for logs.
 */
using System;
using System.Linq;
using ZALVETIA.Essentials;
using JetBrains.Annotations;

namespace ZALVETIA.InstructionMachine
{
    public struct Instruction
    {
        public readonly int line;
        public readonly string label;
        public readonly string instruction;
        public readonly string instructionSuffix;
        public readonly string[] parameters;

        public static Instruction Default => default;

        public Instruction(int line, string label, string instruction, string instructionSuffix, string parameters)
        {
            this.line = line;
            this.label = label;
            this.instruction = instruction;
            this.instructionSuffix = instructionSuffix;
            // Parameters are split on the machine's '|' separator and each piece is trimmed, so "a
            // | b" gives ["a", "b"]. A blank or whitespace-only string gives null rather than an
            // empty array, and ToString prints that as "null".
            this.parameters =
                string.IsNullOrWhiteSpace(parameters) ? null : parameters.Split(InstructionMachine.ArgumentSeparator).Select(x => x.Trim()).ToArray();
        }

        [NotNull]
        public override string ToString()
        {
            return $"Line: {line} | Instruction: {instruction.Quoted()} | InstructionSuffix: {instructionSuffix.Quoted()} | Label: {label.Quoted()}\n" +
                   "Parameters: " + (parameters == null ? "null" : string.Join(" | ", parameters!));
        }
    }
}
