/*
 * Concrete DefaultValueRootBinding type for wardrobe items; it adds no members.
 */
using ZALVETIA.Essentials;

namespace TelroDex.Wardrobe
{
	public class MinifigureWardrobe_Item_DefaultValueRootBinding : DefaultValueRootBinding<MinifigureWardrobe_Item>
	{
	}
}
