/*
 * Wardrobe item sold for resources: InventoryHandler supplies its costs and affordability, keyed
 * by the BoughtReward id, and owning that reward hides the item from the GUI.
 */
using TelroDex.Inventories;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex.Wardrobe
{
    public class MinifigureWardrobe_Item_Buyable : MinifigureWardrobe_Item, IBuyable
    {
        List<InventoryHandler.ResourceCosts> _unlockCosts;
        /// <summary>
        /// Costs are fetched once and cached; a null result is fetched again on the next read.
        /// </summary>
        public List<InventoryHandler.ResourceCosts> UnlockCosts => _unlockCosts ?? (_unlockCosts = InventoryHandler.GetResourceCostsByReward(BoughtReward)?.ToList());
        public bool CanBuy => InventoryHandler.CanUnlock(BoughtReward);

        [SerializeField] string _boughtReward;
        public string BoughtReward => _boughtReward;

        public bool IsBought => RewardProfile.instance.HasReward(_boughtReward);

        public override bool VisibleInGUI => base.VisibleInGUI && !IsBought;
    }
}
