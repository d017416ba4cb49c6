/*
 * Branches an instruction block on whether a reward is held. Parameter 0 names the reward, and the
 * machine jumps to the label in parameter 1 if the reward profile has that reward, otherwise to
 * the label in parameter 2. Any path that leaves the request pending is marked failed.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

namespace TelroDex.Unlockables
{
	public class RewardForkInstructionHandler : AInstructionHandler
	{
		#region Injected References
		[Injected]
		private RewardProfile rewardProfile;
		#endregion


		#region Unity Messages
		protected override IEnumerable AwakeEx()
		{
			return InitializationBehaviour.WaitAll(
				base.AwakeEx(),
				GetService<RewardProfile>(out rewardProfile, null, false, true, false)
			);
		}
		protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request,
			InstructionMachine.ExecutionContext context)
		{
			try
			{
				string reward = instruction.parameters[0];
				// Example: parameters ("key", "A", "B") jump to A when key is held, and a blank
				// key always takes B.
				string label = string.IsNullOrWhiteSpace(reward) == false && rewardProfile.HasReward(reward)
					? instruction.parameters[1]
					: instruction.parameters[2];

				if (!context.InstructionBlock.GetLineNumberByLabel(label, out int jumpToLineNr))
				{
					CSDebug.LogError($"Label {StringHelper.Quoted(label)} not found in instructionBlock {StringHelper.Quoted(context.InstructionBlock.name)}", this);
					return;
				}

				context.Line = jumpToLineNr;
				request.Result = CallResult.Success;
			}
			finally
			{
				// This covers the missing-label return and exceptions such as too few parameters;
				// an exception still propagates after this block.
				if (request.Result == CallResult.PENDING)
				{
					request.Result = CallResult.Failed;
				}
			}
		}
		#endregion
	}
}
