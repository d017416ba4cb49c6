/*
 * Adds every instruction parameter as a flag, either to the flags of the current machine or to the
 * global flags, as chosen in the inspector. The instruction always succeeds.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class AddFlagsInstructionHandler : AInstructionHandler
    {
        [SerializeField, Tooltip("false: Use machine flags - only during current instructionBlock.\ntrue: Use global flags - shared between machines and calles.")] bool globalFlags;

        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // The choice is fixed per handler instance, not per instruction.
            var flags = globalFlags ? context.GlobalFlags : context.MachineFlags;
            foreach (var param in instruction.parameters)
            {
                // AddDistinct keeps a flag from appearing twice when the same name is added again.
                flags.AddDistinct(param);
            }

            request.Result = CallResult.Succeeded;
        }
    }
}
