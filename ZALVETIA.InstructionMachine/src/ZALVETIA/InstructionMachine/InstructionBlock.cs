/*
 * Holds a named, ordered list of parsed lines addressed by 1-based line numbers. It turns one line
 * into an Instruction after filtering it by validity and ignored labels. It fills {name}
 * placeholders in the parameters from a runtime dictionary. Label lookup returns the same 1-based
 * numbering that GetInstructionForLine expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using Exception = System.Exception;
using UnityEngine;

namespace ZALVETIA.InstructionMachine {
    public class InstructionBlock {
        public readonly string name;
        public readonly List<InstructionLine> instructionBlockLines;
        /// <summary>
        /// A snapshot taken at construction. The list is stored by reference, so later changes to
        /// it do not update this value.
        /// </summary>
        public readonly int count;

        public InstructionBlock(string name, List<InstructionLine> instructionBlockLines) {
            this.name = name;
            this.instructionBlockLines = instructionBlockLines;
            count = instructionBlockLines.Count;
        }

        public bool GetInstructionForLine(int line, Dictionary<string, string> runtimeParams, HashSet<string> ignoreLabels, out Instruction instruction) {
            InstructionLine instructionLine = instructionBlockLines[line - 1];
            // A blank instruction or an ignored label gives Instruction.Default and false, so the
            // caller can skip the line.
            if (!instructionLine.Valid(ignoreLabels)) {
                instruction = Instruction.Default;
                return false;
            }
            string parsedParameters = ReplaceVariableWildcards(instructionLine, runtimeParams);
            instruction = new Instruction(instructionLine.line, instructionLine.label, instructionLine.instruction, instructionLine.instructionSuffix, parsedParameters);
            return true;
        }

        public bool GetLineNumberByLabel(String label, out int line) {
            line = instructionBlockLines.IndexOf(x => x.label.Equals(label, StringComparison.InvariantCultureIgnoreCase)) + 1;
            return (line > 0);
        }

        public string ReplaceVariableWildcards(InstructionLine instructionLine, Dictionary<string, string> environmentVariableMapping) {
            string resultString = instructionLine.parameters;
            // Splitting on both braces and keeping odd indexes picks out the text inside each
            // brace pair. For example, "a {x} b {#y}" splits into "a ", "x", " b ", "#y", "" and
            // yields x and #y.
            foreach (string s in resultString.Split('{', '}').Where((element, index) => index % 2 == 1)) {
                // A leading # marks the placeholder as optional. When its name is missing, it is
                // replaced with nothing instead of logging an error.
                var isOptional = s.StartsWithFast("#");
                var envVariableName = isOptional ? s.Substring(1) : s;
                string envValue;
                // The bare name is tried first, then the same name wrapped in square brackets.
                if (environmentVariableMapping == null || !environmentVariableMapping.TryGetValue(envVariableName, out envValue))
                    if (environmentVariableMapping == null || !environmentVariableMapping.TryGetValue("[" + envVariableName + "]", out envValue)) {
                        if (isOptional) {
                            resultString = resultString.Replace("{" + s + "}", "");
                            continue;
                        }
                        // A missing required placeholder is left in the text unchanged after the
                        // error is logged.
                        CSDebug.LogError("Environment-Variable " + s.Quoted() + " not found in mapping-dictionary for block " + name.Quoted() + " | instruction " + instructionLine.instruction.Quoted());
                        continue;
                    }
                // Replace swaps every occurrence at once. With x mapped to "5", the example
                // becomes "a 5 b " once the optional #y is removed.
                resultString = resultString.Replace("{" + s + "}", envValue);
            }
            return resultString;
        }

        public override string ToString() {
            return $"{name} {instructionBlockLines.Count} lines";
        }
    }
}
