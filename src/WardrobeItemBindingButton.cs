/*
 * When throwClothesChangedReward is set, grants the clothes-changed reward only if the base click
 * actually changed Source2's data.
 */
using TelroDex;
using TelroDex.Unlockables;
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;

public class WardrobeItemBindingButton : SetBindingDataButton<MinifigureWardrobe_Item>
{
	[SerializeField] private bool throwClothesChangedReward;

	protected override void OnClicked()
	{
		// The value is captured before the click so it can be compared afterwards.
		var cached = Source2.Data;

		base.OnClicked();

		if (throwClothesChangedReward && Source2.Data != cached)
		{
			RewardProfile.instance.Reward(Config_Lego.ClothesChangedOnce_AchievementReward);
		}
	}
}
