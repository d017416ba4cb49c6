/*
 * Exposes an inventory item's amount as an int, either the amount collected now or TotalAmount,
 * which sums its positive modifiers, as chosen by the serialized amountType; an unbound source
 * gives 0.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using InventoryItem = TelroDex.Inventories.Inventory.InventoryItem;

namespace TelroDex.Inventories
{
    /**
     * Binds the itemAmount of the container to an int
     */
    public class InventoryItemToAmountBinding :
        BindingToBinding<InventoryItem, int>
    {
        [SerializeField]
        private AmountType amountType;
        protected override int GetData()
        {
            return Source.IsBound == false
                ? 0
                : amountType == AmountType.CollectedAmount
                ? Source.Data.Amount
                : Source.Data.TotalAmount;
        }

        public enum AmountType
        {
            CollectedAmount,
            TotalAmount
        }
    }
}
