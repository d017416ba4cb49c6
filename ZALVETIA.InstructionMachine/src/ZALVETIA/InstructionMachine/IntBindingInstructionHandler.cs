/*
 * Sets an int RootBinding from parameter 0 and, if configured, resets it to 0 when the machine
 * ends.
 */
using System.Globalization;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class IntBindingInstructionHandler : ABindingInstructionHandler<int>
    {
        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // Parsing uses the invariant culture and plain integer style: "-12" or " 7 " parse,
            // while "1,000", "2.5" or a missing parameter fail.
            if ((instruction.parameters?.Length ?? 0) == 0 || !int.TryParse(instruction.parameters[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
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
