/*
 * Grants a reward from an instruction. The key comes from parameter 0, or from the context's
 * runtime parameter stored under SequenceRewardKey when that is blank or the parameter array is
 * null.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

namespace TelroDex.Unlockables
{
	public class RewardInstructionHandler : AInstructionHandler
	{
		#region Constants
		public const string SequenceRewardKey = "[SQR]";
		#endregion
		
		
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
		
		protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
		{
			string reward = instruction.parameters?[0];
			if (string.IsNullOrWhiteSpace(reward) && context.RuntimeParams_Readonly != null)
			{
				context.RuntimeParams_Readonly.TryGetValue(SequenceRewardKey, out reward);
			}
			
			rewardProfile.Reward(reward);
			// The request is marked successful whatever Reward does with the key.
			request.Result = CallResult.Success;
		}
		#endregion
	}
}
