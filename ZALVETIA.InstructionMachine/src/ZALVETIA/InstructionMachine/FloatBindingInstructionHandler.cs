/*
 * Parses the first parameter as a float and writes it to RootBinding, then registers a binding
 * reset with the machine. A missing or unparsable parameter fails the request before the binding
 * is touched. Thousands separators are rejected, so "1,000" fails to parse.
 */
using System.Globalization;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class FloatBindingInstructionHandler : ABindingInstructionHandler<float>
    {
        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // Invariant culture means "0.5" parses, "0,5" fails regardless of system locale.
            if ((instruction.parameters?.Length ?? 0) == 0 || !float.TryParse(instruction.parameters[0], NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
            {
                request.Result = CallResult.Failed;
                return;
            }

            RootBinding.SetImmediate(value);

            RegisterBindingReset(context.InstructionMachine);

            request.Result = CallResult.Succeeded;
        }
    }
}
