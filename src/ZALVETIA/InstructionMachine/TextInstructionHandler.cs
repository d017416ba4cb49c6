/*
 * Writes the instruction's first parameter into a string binding and reports SUCCESS. The binding
 * is looked up by its serialized name.
 */
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class TextInstructionHandler : AInstructionHandler
    {
        [Injected] RootBinding<string> textBinding;
        [SerializeField] string textBindingName;

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // The lookup runs on the first Execute, and again whenever the field is still null.
            if (textBinding.IsNull())
            {
                Injection.Get(out textBinding, this, textBindingName);
            }

            textBinding.SetImmediate(instruction.parameters[0]);

            request.Result = CallResult.SUCCESS;
        }
    }
}
