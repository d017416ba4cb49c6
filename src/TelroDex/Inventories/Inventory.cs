using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static TelroDex.Unlockables.RewardProfile;

namespace TelroDex.Inventories
{
    /**
     * manages the different items the player can collect and sets their amount based on the unlocked rewards
     */
    public class Inventory : Binding<IEnumerable<Inventory.InventoryItem>>
    {
        [SerializeField]
        internal DependencyCollection<InventoryItem> inventoryItems;

        /// <summary>
        /// Maps a reward name to the items whose amount depends on it, so a gathered reward updates
        /// only those items.
        /// </summary>
        private readonly Dictionary<string, List<InventoryItem>> changedRegisters = new Dictionary<string, List<InventoryItem>>();

        [Injected]
        private RewardProfile rewardProfile;

        protected override IEnumerable<InventoryItem> GetData()
        {
            // get each InventoryItemHolders content
            return inventoryItems;
        }

        /// <summary>
        /// RewardProfile must be bound before OnEnableEx subscribes to it, so awake waits for both
        /// the base and the service.
        /// </summary>
        protected override System.Collections.IEnumerable AwakeEx()
        {
            // wait till awakeEx completed and service is bound
            yield return InitializationBehaviour.WaitAll(
                    base.AwakeEx(),
                    GetService<RewardProfile>(out rewardProfile)
                );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // register for changes in rewards
            rewardProfile.RewardGathered += RewardProfile_Rewarded;
            InventoryHandler.Register(this);

            // Batches the change notifications from the initial amount updates into one change
            // handle.
            using (inventoryItems.ChangeHandle())
            {
                foreach (var item in inventoryItems)
                {
                    // Distinct keeps an item from being registered twice under one reward when
                    // several configs share that requirement.
                    item.RewardConfigs.Select(x => x.RewardRequirement).Distinct().
                        ForEach(x =>
                        {
                            RegisterChangedAction(x, item);
                        });
                    UpdateItem(item);
                }
            }
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            rewardProfile.RewardGathered -= RewardProfile_Rewarded;

            InventoryHandler.UnRegister(this);

            foreach (var item in inventoryItems)
            {
                item.RewardConfigs.Select(x => x.RewardRequirement).Distinct().
                    ForEach(x =>
                    {
                        UnRegisterChangedAction(x, item);
                    });
            }
        }

        /**
         * register changed action when reward with the name reward changed to the item action
         */
        private void RegisterChangedAction(string reward, InventoryItem item)
        {
            if (!changedRegisters.TryGetValue(reward, out var items))
            {
                changedRegisters.Add(reward, items = new List<InventoryItem>());
            }

            items.AddDistinct(item);
        }

        /**
         * unregister changed action when reward with the name reward changed to the item action
         */
        private void UnRegisterChangedAction(string reward, InventoryItem item)
        {
            if (!changedRegisters.TryGetValue(reward, out var items))
            {
                return;
            }

            // The emptied list stays in the map, so TryGetItemsWithRewardModifier can still return
            // true with no items.
            items.Remove(item);
        }

        /**
         * rngisters a reward change
         * updates the item if this reward is registered
         */
        private void RewardProfile_Rewarded(string reward, bool gathered)
        {
            if (!changedRegisters.TryGetValue(reward, out var items))
            {
                return;
            }

            foreach (var item in items)
            {
                UpdateItem(item);
            }
        }

        /**
         * updates the items amount depending on the unlocked rewards
         */
        private void UpdateItem(InventoryItem item)
        {
            var amount = 0;
            // iterate over the changes of the itemconfig
            foreach (var rewardAmountConfig in item.RewardConfigs)
            {
                if (rewardProfile.HasReward(rewardAmountConfig.RewardRequirement))
                {
                    amount += rewardAmountConfig.ModifyValue;
                }
            }

            item.Amount = amount;
        }

        /**
         * Gets all the items in the inventory, which will change there amount, when the item specified in 
         * the parameter reward is unlocked.
         */
        internal bool TryGetItemsWithRewardModifier(string rewardModifier, out List<InventoryItem> items)
        {
            return changedRegisters.TryGetValue(rewardModifier, out items);
        }

        /**
         * a container for an item, it's corresponding configuration
         * and changes the items amount  if a reward is gathered
         */
        [System.Serializable]
        public class InventoryItem : DependencyObject
        {
            [SerializeField]
            private ItemConfiguration _itemConfiguration;
            [SerializeField]
            private List<InventoryItemRewardAmountConfig> _rewardConfigs;
            [SerializeField]
            private ShowTypeEnum _showType;

            private int _amount;

            public ItemConfiguration Configuration
            {
                get
                {
                    return _itemConfiguration;
                }
            }

            public List<InventoryItemRewardAmountConfig> RewardConfigs
            {
                get
                {
                    return _rewardConfigs;
                }
            }

            public ShowTypeEnum ShowType
            {
                get
                {
                    return _showType;
                }
            }

            public int Amount
            {
                get
                {
                    return _amount;
                }
                internal set
                {
                    if (_amount == value)
                    {
                        return;
                    }

                    if (Config_Essentials.DebugBuild)
                    {
                        if (value < 0)
                        {
                            Debug.LogError("[Inventory:InventoryItem] amount set to negative value.");
                        }
                    }

                    // Negative sums are clamped to 0. Only debug builds log the negative value;
                    // other builds clamp silently.
                    _amount = Mathf.Max(value, 0);
                    SetChanged();
                }
            }

            /// <summary>
            /// TotalAmount counts only positive modifiers, so +5, +3 and -2 give 8, the "Y" in an
            /// XofY display.
            /// </summary>
            public int TotalAmount
            {
                get
                {
                    return RewardConfigs.Sum(x => x.ModifyValue > 0 ? x.ModifyValue : 0);
                }
            }

            public enum ShowTypeEnum
            {
                Amount,
                XofY,
            }
        }

        /**
         * A container for the item configurations
         */
        [System.Serializable]
        public class InventoryItemRewardAmountConfig
        {
            [SerializeField]
            private string _rewardRequirement;
            [SerializeField]
            private int _modifyValue;

            public string RewardRequirement
            {
                get
                {
                    return _rewardRequirement;
                }
            }

            public int ModifyValue
            {
                get
                {
                    return _modifyValue;
                }
            }
        }
    }
}
