/*
 * Builds a list of interrupt context names from the instruction's parameters and enters that
 * context on the instruction machine. A trailing "[OnInterrupt]:label" parameter is not a name; it
 * becomes a callback that moves context.Line to that label's line when the context is interrupted.
 * Because the result is set in the finally block, the request completes even when an early return
 * or an exception leaves the loop.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class EnterInterruptContextInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// Enters an interrupt context listing the parameter names; the request always succeeds,
        /// even on exceptions.
        /// </summary>
        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                if (instruction.parameters == null || instruction.parameters.Length == 0)
                {
                    // No parameters enter the default empty-named context.
                    context.InstructionMachine.EnterInterruptContext("".Yield());
                    return;
                }

                var contextNames = new List<string>();
                Func<bool> onInterrupt = null;

                // For example, parameters "a", "b", "[OnInterrupt]:x" give the names a and b plus
                // a jump to label x, while a lone "[OnInterrupt]:x" gives the empty name. An
                // "[OnInterrupt]:" parameter that is not last is kept as an ordinary name.
                for (var i = 0; i < instruction.parameters.Length; i++)
                {
                    var param = instruction.parameters[i];

                    // interrupt callback defined
                    if (i == instruction.parameters.Length - 1 && param.StartsWithFast("[OnInterrupt]:"))
                    {
                        // if not given make it default
                        if (i == 0)
                            contextNames.Add("");
                        // The lambda captures the loop-local param, so it keeps this parameter's
                        // text. Split(":")[1] takes the text between the first and second colon,
                        // so "[OnInterrupt]:x" yields "x".
                        onInterrupt = () =>
                        {
                            // The label is read when the interrupt happens; a missing label logs
                            // and returns false.
                            var l = param.Split(":")[1];
                            if (!context.InstructionBlock.GetLineNumberByLabel(l, out var ln))
                            {
                                CSDebug.LogError("Label " + l.Quoted() + " not found in instructionBlock " + context.InstructionBlock.name.Quoted(), this);
                                return false;
                            }

                            context.Line = ln;
                            return true;
                        };
                        break;
                    }

                    contextNames.AddDistinct(param);
                }

                var interruptContext = context.InstructionMachine.EnterInterruptContext(contextNames);
                // The callback is attached only after the context exists; with no trailing
                // [OnInterrupt] parameter nothing is subscribed.
                if (onInterrupt != null)
                    interruptContext.OnInterrupt += onInterrupt;
            }
            finally
            {
                request.Result = CallResult.Succeeded;
            }
        }
    }
}
