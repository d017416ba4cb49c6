/*
 * Keeps a list of the enabled Inventory instances and answers questions across all of them:
 * whether some inventory holds an item in a given amount, what a reward costs, and whether it can
 * be paid for. Inventories add themselves through Register when enabled and remove themselves
 * through UnRegister when disabled, so queries only see enabled ones. Costs come from reward
 * configs that have a negative modify value for the bought reward, found through each inventory's
 * map from reward to items. Every query first checks that the singleton exists and returns false,
 * or null for costs, when it does not.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex.Inventories
{
    /**
     * Handles the inventories and provides querying methods 
     */
    public class InventoryHandler :
        SingletonInitializationBehaviour<InventoryHandler>
    {
        /// <summary>
        /// Each registered inventory is held once, because Register uses AddDistinct, so
        /// registering the same inventory twice leaves a single entry.
        /// </summary>
        private readonly List<Inventory> inventories = new List<Inventory>();

        public static void Register(Inventory inventory)
        {
            // When no handler instance exists, the inventory is not recorded, and it stays unknown
            // to the queries until its next enable calls Register again.
            if (!DoesSingletonInstanceExist(false))
            {
                return;
            }
            instance.inventories.
                AddDistinct(inventory);
        }

        public static void UnRegister(Inventory inventory)
        {
            if (!DoesSingletonInstanceExist(false))
            {
                return;
            }
            instance.inventories.
                Remove(inventory);
        }

        public static bool HasItem(string itemId, int amount = 1)
        {
            if (!DoesSingletonInstanceExist(false))
            {
                return false;
            }
            // True when, in any registered inventory, the first item with this id holds at least
            // the amount; a second item with the same id in that inventory is never checked.
            // Example: amount 3 against an item holding 2 is false for that inventory.
            return instance.inventories.Any(x =>
            {
                var item = x.inventoryItems.FirstOrDefault(y => y.Configuration.ItemId == itemId);
                return item != null && item.Amount >= amount;
            });
        }

        /**
         * returns the itemConfiguration ids and the amount, which need to be payed to gather the reward
         */
        internal static IEnumerable<ResourceCosts> GetResourceCostsByReward(string boughtReward)
        {
            using (TordeRelProfiling.Profile("GetResourceCostsByReward"))
            {
                if (!DoesSingletonInstanceExist(false))
                {
                    return null;
                }
                // Only items registered under this reward are visited, and only their configs for
                // this exact reward with a negative value become costs, with the sign removed.
                // Example: a config of -5 gives Amount 5, while a config of +2 for the same reward
                // gives nothing.
                return instance.inventories.SelectMany(x =>
                {
                    if (x.TryGetItemsWithRewardModifier(boughtReward, out var items))
                    {
                        return items.SelectMany(y => y.RewardConfigs
                        .Where(z => z.RewardRequirement == boughtReward && z.ModifyValue < 0)
                        .Select(w => new ResourceCosts()
                        {
                            ItemConfiguration = y.Configuration,
                            Amount = Mathf.Abs(w.ModifyValue)
                        }));
                    }
                    else
                    {
                        return Enumerable.Empty<ResourceCosts>();
                    }
                });
            }
        }

        public static bool CanUnlock(string reward)
        {
            if (!DoesSingletonInstanceExist(false))
            {
                return false;
            }

            var costs = GetResourceCostsByReward(reward);

            // An empty cost list is treated as misconfiguration: a reward that no item pays for is
            // logged and reported as not unlockable, rather than as free.
            if (costs.Count() == 0)
            {
                CSDebug.LogError("Reward " + reward.Quoted() + " is not defined as negative-modifier in any itemConfiguration");
                return false;
            }

            // Each cost entry is checked on its own, so two entries for the same item are each
            // compared with the full amount held, not with their sum.
            return costs.All(x => HasItem(x));
        }

        private static bool HasItem(ResourceCosts resourceCosts)
        {
            if (!DoesSingletonInstanceExist(false))
            {
                return false;
            }
            return instance.inventories.Any(x =>
            {
                // Items are matched by the id of the cost's configuration, and the first match per
                // inventory decides.
                var item = x.inventoryItems.FirstOrDefault(y => y.Configuration.ItemId == resourceCosts.ItemConfiguration.ItemId);
                return item != null && item.Amount >= resourceCosts.Amount;
            });
        }

        // a container for the item configurations and the amounts of the item
        public struct ResourceCosts
        {
            public ItemConfiguration ItemConfiguration { get; internal set; }
            public int Amount { get; internal set; }

            /**
             * Returns a textual description of itemConfigurations and amounts
             */
            internal string GetItemCostsText(bool includeTextName, bool includeTextIcons)
            {
                // Starts with the bare number and appends the localized name and a TextMeshPro
                // sprite tag, each only when requested and when its field is not blank. Example:
                // Amount 3 with both flags set gives the number, a space, the localized name, then
                // the sprite tag.
                var itemText = Amount.ToString();
                if (includeTextName && !string.IsNullOrWhiteSpace(ItemConfiguration.ItemNameLC))
                {
                    itemText = itemText + " " + Localizer.Text(ItemConfiguration.ItemNameLC);
                }
                if (includeTextIcons && !string.IsNullOrWhiteSpace(ItemConfiguration.TMProTextSpriteId))
                {

                    itemText = itemText + " <sprite name=\"" + ItemConfiguration.TMProTextSpriteId + "\">";
                }
                return itemText;
            }
        }
    }
}
