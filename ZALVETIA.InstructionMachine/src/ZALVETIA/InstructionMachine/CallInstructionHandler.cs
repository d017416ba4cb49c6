/*
 * Runs another instruction block, named by the instruction suffix, as a subroutine and waits for
 * it to finish. Runtime parameters whose keys are wrapped in square brackets flow in both
 * directions: the caller's bracketed entries are passed in, and any bracketed entries in the
 * returned dictionary are written back into the caller's context. Positional parameters reach the
 * callee under the keys "1", "2" and so on.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class CallInstructionHandler : AInstructionHandler
    {
        protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            if (string.IsNullOrWhiteSpace(instruction.instructionSuffix))
            {
                CSDebug.LogError("Call instruction called without methodName provided");
                request.Result = CallResult.Failed;
                return;
            }

            Dictionary<string, string> runtimeParams = null;

            if (context.RuntimeParams_Readonly != null)
            {
                foreach (var kvp in context.RuntimeParams_Readonly)
                {
                    // Only keys such as "[score]" are passed on. Unbracketed keys stay private to
                    // the caller.
                    if (kvp.Key.StartsWithFast("[") && kvp.Key.EndsWithFast("]"))
                    {
                        if (runtimeParams == null)
                            runtimeParams = new Dictionary<string, string>();
                        runtimeParams.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            // For parameters ["a", "b"] the callee sees "1" → "a" and "2" → "b". Numeric keys can
            // never clash with bracketed ones, so Add does not hit a duplicate key.
            if (instruction.parameters?.Length > 0)
            {
                if (runtimeParams == null)
                    runtimeParams = new Dictionary<string, string>(instruction.parameters.Length);

                for (var i = 0; i < instruction.parameters.Length; i++)
                {
                    var parameter = instruction.parameters[i];
                    runtimeParams.Add($"{i + 1}", parameter);
                }
            }

            // The same request and its cancellation token are handed to the callee, so cancelling
            // the caller also cancels the nested block.
            runtimeParams = await context.InstructionMachine.ExecuteInstructionBlockAsync(instruction.instructionSuffix, request, runtimeParams, request.CancellationToken);

            if (runtimeParams != null)
            {
                foreach (var kvp in runtimeParams)
                {
                    // Returned bracketed values overwrite the caller's entries with the same key,
                    // and keys the caller did not have before are added.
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
