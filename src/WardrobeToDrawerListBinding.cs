/*
 * Exposes the injected wardrobe service's drawer collection as this binding's data.
 */
using System.Collections;
using System.Collections.Generic;
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;

public class WardrobeToDrawerListBinding : ServiceToBinding<MinifigureWardrobe, IEnumerable<MinifigureWardrobe_Drawer>>
{
	protected override IEnumerable<MinifigureWardrobe_Drawer> GetData() => Source.WardrobeDrawers;
}
