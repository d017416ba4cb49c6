/*
 * Sets visibility from whether the unlockable source has consumed its required reward in the
 * RewardProfile, checking again on each service change.
 */
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Unlockables
{
	public class UnlockableUnlockedVisibility : Visibility<IUnlockable, RewardProfile>
	{
        #region Overrides of Visibility<IUnlockable,RewardProfile>
        protected override void OnServiceChanged()
        {
	        base.OnServiceChanged();
            SetVisible(Source2.HasRewardConsumed(Source), false);
        }
        #endregion
    }
}
