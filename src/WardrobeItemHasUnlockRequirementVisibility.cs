/*
 * Shows its object when the bound wardrobe item has a non-blank reward requirement.
 */
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;

public class WardrobeItemHasUnlockRequirementVisibility : Visibility<IBinding<MinifigureWardrobe_Item>>
{
	#region Methods
	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();

		if (!Source.IsBound)
		{
			// With nothing bound, the invert flag itself is passed as the visibility value.
			SetVisible(isVisible: invert);
		}
		else
		{
			SetVisible(isVisible: !string.IsNullOrWhiteSpace(Source.Data.RewardRequirement));
		}
	}
	#endregion
}
