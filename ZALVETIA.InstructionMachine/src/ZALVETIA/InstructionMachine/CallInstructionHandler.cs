using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class CallInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// Calls the block named by the instruction suffix, passing bracketed runtime parameters
        /// plus positional ones keyed "1", "2", ...; e.g. parameters a,b give "1"=a, "2"=b.
        /// </summary>
        protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            if (string.IsNullOrWhiteSpace(instruction.instructionSuffix))
            {
                CSDebug.LogError("Call instruction called without methodName provided");
                request.Result = CallResult.Failed;
                return;
            }

            Dictionary<string, string> rps = null;

            if (context.RuntimeParams_Readonly != null)
            {
                foreach (var kvp in context.RuntimeParams_Readonly)
                {
                    // Only keys like "[x]" cross into the called block and back; positional keys
                    // stay local.
                    if (kvp.Key.StartsWithFast("[") && kvp.Key.EndsWithFast("]"))
                    {
                        if (rps == null)
                            rps = new Dictionary<string, string>();
                        rps.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            if (instruction.parameters?.Length > 0)
            {
                if (rps == null)
                    rps = new Dictionary<string, string>(instruction.parameters.Length);

                for (var i = 0; i < instruction.parameters.Length; i++)
                {
                    var parameter = instruction.parameters[i];
                    rps.Add($"{i + 1}", parameter);
                }
            }

            // The request is passed through so the called block decides its result.
            rps = await context.InstructionMachine.ExecuteInstructionBlockAsync(instruction.instructionSuffix, request, rps, request.CancellationToken);

            if (rps != null)
            {
                foreach (var kvp in rps)
                {
                    if (kvp.Key.StartsWithFast("[") && kvp.Key.EndsWithFast("]"))
                    {
                        context.RuntimeParams_Readonly ??= new();
                        context.RuntimeParams_Readonly[kvp.Key] = kvp.Value;
                    }
                }
            }
        }
    }
}
