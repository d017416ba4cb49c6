/*
 * Copies the current value of an injected binding into the running machine's runtime parameters.
 * Parameter 0 is the binding's injection name and parameter 1 is the runtime parameter key. The
 * binding's public "Data" property is read through reflection, so any binding type with such a
 * property works. The finally block turns a still-pending result into Failed, so every path that
 * did not store a value reports failure.
 */
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System;
using System.Globalization;
using System.Reflection;

public class SetBindingValueAsInstructionMachineParameterInstructionHandler : AInstructionHandler
{
    protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
    {
        try
        {
            // Both the binding name and the target key must be non-blank; fewer than two
            // parameters fails at once.
            if ((instruction.parameters?.Length ?? 0) < 2 || string.IsNullOrWhiteSpace(instruction.parameters[0]) || string.IsNullOrWhiteSpace(instruction.parameters[1]))
            {
                request.Result = CallResult.Failed;
                return;
            }

            var binding = Injection.Get<IBinding>(this, instruction.parameters[0], false);
            if (binding == null)
            {
                CSDebug.LogError("Unable to inject Binding with injectName " + instruction.parameters[0].Quoted());
                request.Result = CallResult.Failed;
                return;
            }

            // If the binding has no "Data" property, nothing is stored and the finally block marks
            // the request as Failed.
            var prop = binding.GetType().GetProperty("Data");
            if (prop != null)
            {
                // A null Data value becomes an empty string, and numbers are formatted without
                // local culture, so 1.5 is stored as "1.5", never "1,5".
                var val = Convert.ToString(prop.GetValue(binding), CultureInfo.InvariantCulture);
                context.RuntimeParams_Readonly ??= new();
                context.RuntimeParams_Readonly[instruction.parameters[1]] = val;
                request.Result = CallResult.Succeeded;
            }
        }
        finally
        {
            if (request.Result == CallResult.Pending)
                request.Result = CallResult.Failed;
        }
    }
}
