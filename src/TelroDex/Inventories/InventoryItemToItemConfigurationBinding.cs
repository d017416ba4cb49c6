/*
 * Exposes the ItemConfiguration of the bound inventory item, or null while the source binding is
 * unbound, so consumers must handle null.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using InventoryItem = TelroDex.Inventories.Inventory.InventoryItem;

namespace TelroDex.Inventories
{
    /**
     * unpacks the itemConfiguration from an inventoryItem container
     */
    public class InventoryItemToItemConfigurationBinding :
        BindingToBinding<InventoryItem, ItemConfiguration>
    {
        protected override ItemConfiguration GetData()
        {
            return Source.IsBound == false
                ? null
                : Source.Data.Configuration;
        }
    }
}
