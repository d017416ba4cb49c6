/*
 * Specializes AListBindingListCreator for wardrobe drawers without adding any members.
 */
using TelroDex.Wardrobe;

public class WardrobeDrawerListCreator : AListBindingListCreator<MinifigureWardrobe_Drawer>
{
	
}
