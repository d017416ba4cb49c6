/*
 * Picks one entry from a bound list of resource costs by the serialized listIndex and exposes its
 * item configuration; an unbound source, or an index at or past the end of the list, gives null.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using ResourceCosts = TelroDex.Inventories.InventoryHandler.ResourceCosts;

namespace TelroDex.Inventories
{
    /**
     * Binds the itemConfiguration to which the listIndex points, to itemConfiguraton
     */ 
    public class InventoryResourceCostsToItemConfigurationBinding :
        BindingToBinding<List<ResourceCosts>, ItemConfiguration>
    {
        [SerializeField]
        private int listIndex;

        protected override ItemConfiguration GetData()
        {
            if (Source.IsBound && Source.Data.Count > listIndex)
            {
                return Source.Data[listIndex].ItemConfiguration;
            }
            return null;
        }
    }
}
