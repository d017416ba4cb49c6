/*
 * Removes every instruction parameter from either the current machine's flags or the global flags,
 * as set in the inspector. The instruction always succeeds.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class RemoveFlagsInstructionHandler : AInstructionHandler
    {
        [SerializeField, Tooltip("false: Use machine flags - only during current instructionBlock.\ntrue: Use global flags - shared between machines and calles.")] bool globalFlags;

        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // The same switch as in AddFlagsInstructionHandler, so a matching pair of handlers
            // should use the same setting.
            var flags = globalFlags ? context.GlobalFlags : context.MachineFlags;
            foreach (var param in instruction.parameters)
            {
                flags.Remove(param);
            }

            request.Result = CallResult.Succeeded;
        }
    }
}
