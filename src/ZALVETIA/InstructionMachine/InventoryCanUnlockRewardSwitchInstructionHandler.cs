/*
 * Jumps the instruction block to one of two labels, depending on whether
 * InventoryHandler.CanUnlock accepts the reward. The reward is the first parameter, or the "[SQR]"
 * runtime parameter when that is blank. The machine is redirected by setting context.Line to the
 * chosen label's line.
 */
using TelroDex.Inventories;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class InventoryCanUnlockRewardSwitchInstructionHandler : AInstructionHandler
    {
        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // The count check only logs an error and does not stop the steps below.
            if (instruction.parameters.Length != 3)
            {
                Debug.LogError("[InventoryCanUnlockRewardSwitchInstructionHandler] requires 3 Arguments \"RewardToCheck[Default: SequenceReward] | Label_True | Label_False\"");
            }

            string rewardName;
            if (string.IsNullOrWhiteSpace(instruction.parameters?[0]))
            {
                // A blank first parameter selects the reward stored in the runtime parameters
                // under "[SQR]".
                context.RuntimeParams_Readonly.TryGetValue("[SQR]", out rewardName);
            }
            else
            {
                rewardName = instruction.parameters[0];
            }

            // Parameter 1 is the label used when the reward can be unlocked, and parameter 2 is
            // the label used otherwise.
            var labelName = InventoryHandler.CanUnlock(rewardName) ? instruction.parameters[1] : instruction.parameters[2];

            // An unknown label reports ERROR and leaves context.Line where it was.
            if (!context.InstructionBlock.GetLineNumberByLabel(labelName, out var lineNumber))
            {
                CSDebug.LogError("Label " + labelName.Quoted() + " not found in instructionBlock " + context.InstructionBlock.name.Quoted(), this);
                request.Result = CallResult.ERROR;
                return;
            }

            context.Line = lineNumber;
            request.Result = CallResult.SUCCESS;
        }
    }
}
