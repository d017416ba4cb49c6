using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Inventories
{
    /**
     * the root binding of the inventoryItem container
     */
    public class InventoryItemRootBinding :
        RootBinding<Inventory.InventoryItem>
    {
    }
}
