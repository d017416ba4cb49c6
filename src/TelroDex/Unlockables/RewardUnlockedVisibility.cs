/*
 * Shows its target while the RewardProfile holds the reward whose id the string binding carries;
 * while that binding is unbound, visibility takes the invert value.
 */
using TelroDex.Unlockables;
using ZALVETIA.Essentials;

namespace TelroDex.Unlockables
{
	public class RewardUnlockedVisibility : Visibility<RewardProfile, IBinding<string>>
	{
		#region Overrides of Visibility<RewardProfile,IBinding<string>>
		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			if (!Source2.IsBound)
			{
				SetVisible(invert, false);
				return;
			}
			SetVisible(Source.HasReward(Source2.Data), false);
		}
		#endregion
	}
}
