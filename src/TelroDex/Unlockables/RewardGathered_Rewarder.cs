/*
 * Grants every reward in toReward once at least amountToCheck of the rewards in toCheck are held.
 * It checks when enabled, and again whenever the reward profile reports a gathered reward that is
 * listed in toCheck. It listens for those reports only while enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Unlockables
{
	public class RewardGathered_Rewarder : InitializationBehaviour
	{
		#region Inspector
		[SerializeField]
		private List<string> toCheck;
		[SerializeField]
		private List<string> toReward;
		
		[SerializeField]
		private int amountToCheck = 1;
		#endregion
		
		
		#region References
		[Injected]
		private RewardProfile rewardProfile;
		#endregion
		
		
		#region Unity Messages
		
		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(
				base.AwakeEx(),
				GetService(out rewardProfile, null, false, true, true));
		}
		
		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			Check();
			
			rewardProfile.RewardGathered += RewardProfile_Rewarded;
		}
	

		protected override void OnDisableEx()
		{
			base.OnDisableEx();

			rewardProfile.RewardGathered -= RewardProfile_Rewarded;
		}
		#endregion

		#region Methods
		
		private void RewardProfile_Rewarded(string reward, bool gathered)
		{
			if (!toCheck.Contains(reward))
			{
				return;
			}
			
			Check();
		}

		protected void Check()
		{
			int foundToCheckAmount = 0;
			for (var index = 0; index < toCheck.Count; index++)
			{
				string rewardToCheck = toCheck[index];
				// Blank entries are logged and skipped, and they never count toward the threshold.
				if (string.IsNullOrWhiteSpace(rewardToCheck))
				{
					CSDebug.LogError($"Defined reward on index {index} is IsNullOrWhiteSpace ({gameObject.name})", this);
					continue;
				}
				
				if (rewardProfile.HasReward(rewardToCheck))
				{
					++foundToCheckAmount;
				}

				// Counting stops once the threshold is met; for example, with amountToCheck 2 and
				// the first two entries held, the loop stops after index 1.
				if (foundToCheckAmount == amountToCheck)
				{
					break;
				}
			}

			// With amountToCheck at 0 or below, this condition holds even when nothing was found.
			if (foundToCheckAmount >= amountToCheck)
			{
				// Outside debug builds the handler is removed before granting; in debug builds it
				// stays subscribed, so later matching events can grant toReward again.
				if(!Config_Essentials.DebugBuild)
					rewardProfile.RewardGathered -= RewardProfile_Rewarded;
				toReward.ForEach(x => rewardProfile.Reward(x));
			}
		}
		#endregion
	}
}
