/*
 * Maps a bound drawer to those of its wardrobe items that are visible in the GUI. It gives null
 * when the drawer is unbound or the wardrobe returns no item list.
 */
using System.Collections;
using System.Collections.Generic;
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using System.Linq;

public class WardrobeDrawerToItemListBinding : BindingToBinding<MinifigureWardrobe_Drawer,
	IEnumerable<MinifigureWardrobe_Item>>
{
	#region Injected Variables

	[Injected]
	private MinifigureWardrobe wardrobe;
	#endregion
	
	#region Unity Messages

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out wardrobe, null, false, true, false));
	}
	#endregion
	#region Methods
	
	protected override IEnumerable<MinifigureWardrobe_Item> GetData()
	{
		if (!Source.IsBound)
		{
			return null;
		}
		
		
		var drawerItems = wardrobe.GetDrawerItems(Source.Data);
		if (drawerItems == null)
		{
			return null;
		}

		// Where is deferred, so VisibleInGUI is read each time the result is enumerated.
		return drawerItems.Where(x => x.VisibleInGUI);
	}
	#endregion
}
