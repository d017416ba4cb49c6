/*
 * Buys the wardrobe item in the bound buyable and then equips it. A click does nothing if nothing
 * is bound, the item is already bought, it is not a buyable wardrobe item, or the inventory cannot
 * cover its bought reward. Otherwise the bought reward is granted, and the matching equipable
 * item, if any, is written to the equipped binding.
 */
using System.Collections;
using TelroDex.Inventories;
using TelroDex.Unlockables;
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;

public class WardrobeItemBuyButton : CSButton
{
	#region Injected Variables

	[Injected]
	private IBinding<IBuyable> buyableBinding;
	[SerializeField]
	private string buyableBindingName;
	
	[Injected]
	private RootBinding<MinifigureWardrobe_Item> equippedBinding;
	[SerializeField]
	private string equippedBindingName;
	#endregion

	#region Unity Messages
	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out buyableBinding, buyableBindingName, false, true, false),
			GetService(out equippedBinding, equippedBindingName, false, true, false)
		);
	}
	#endregion
	#region Methods
	protected override void OnClicked()
	{
		if (!buyableBinding.IsBound)
		{
			return;
		}
		
		if (buyableBinding.Data.IsBought)
		{
			return;
		}

		if (!(buyableBinding.Data is MinifigureWardrobe_Item_Buyable item))
		{
			return;
		}
		
		if (!InventoryHandler.CanUnlock(buyableBinding.Data.BoughtReward))
		{
			CSDebug.LogWarning($"Cant buy {StringHelper.Quoted(item.Configuration.name)}. not enough resources in inventory");
			return;
		}
		
		// The purchase is made only by granting BoughtReward through the reward profile.
		RewardProfile.instance.Reward(buyableBinding.Data.BoughtReward);

		var itemEquipable = SingletonInitializationBehaviour<MinifigureWardrobe>.instance.GetEquipableByConfig(item.Configuration);
		if (itemEquipable != null)
		{
			equippedBinding.SetImmediate(itemEquipable);
		}
	}
	#endregion
}
