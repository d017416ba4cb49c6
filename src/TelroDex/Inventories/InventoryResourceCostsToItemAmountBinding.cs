using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using ResourceCosts = TelroDex.Inventories.InventoryHandler.ResourceCosts;

namespace TelroDex.Inventories
{
    /**
     * Binds the amount of the itemConfiguraiton, to which the listIndex points,
     * to a int
     */ 
    public class InventoryResourceCostsToItemAmountBinding :
        BindingToBinding<List<ResourceCosts>, int>
    {
        [SerializeField]
        private int listIndex;

        protected override int GetData()
        {
            // An index past the list end yields 0, so a fixed slot stays empty when a reward has
            // fewer costs; a negative index is not guarded.
            if (Source.IsBound && Source.Data.Count > listIndex)
            {
                return Source.Data[listIndex].Amount;
            }
            return 0;
        }
    }
}
