/*
 * Specializes BindingMatchVisibility for wardrobe drawers without adding any members.
 */
using TelroDex.Wardrobe;

public class WardrobeDrawerMatchVisibility : BindingMatchVisibility<MinifigureWardrobe_Drawer>
{
}
