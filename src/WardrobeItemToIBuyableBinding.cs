/*
 * Exposes the bound wardrobe item as IBuyable, or null when the item is not buyable.
 */
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;

public class WardrobeItemToIBuyableBinding : BindingToBinding<MinifigureWardrobe_Item,IBuyable>
{
	#region Methods
	protected override IBuyable GetData() => Source.Data as IBuyable;
	#endregion
}
