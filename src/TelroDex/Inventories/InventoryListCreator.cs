/*
 * Creates list entries for inventory items but returns null instead of calling the base creator
 * for items with an amount of zero or lower, unless showEmptyItems is set.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using static TelroDex.Inventories.Inventory;

namespace TelroDex.Inventories
{
    /**
     * Creates a list of infoBoxes for each item in the list 
     */
    public class InventoryListCreator :
        AListBindingListCreator<InventoryItem>
    {
        [SerializeField]
        private bool showEmptyItems;

        protected override GameObject CreateInstance(InventoryItem element)
        {
            if (!showEmptyItems
                && element.Amount <= 0)
            {
                return null;
            }
            return base.CreateInstance(element);
        }
    }
}
