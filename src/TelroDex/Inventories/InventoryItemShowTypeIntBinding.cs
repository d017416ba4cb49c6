using ZALVETIA.Essentials;
using UnityEngine;
using InventoryItem = TelroDex.Inventories.Inventory.InventoryItem;

namespace TelroDex.Inventories
{
    /**
     * Binds the show type from the inventoryItem container to an int 
     */
    public class InventoryItemShowTypeIntBinding :
        BindingToBinding<InventoryItem, int>
    {
        protected override int GetData()
        {
            // When unbound this falls back to 0, the value of the first enum member, Amount.
            return Source.IsBound == false
                ? 0
                : (int)Source.Data.ShowType;
        }
    }
}
