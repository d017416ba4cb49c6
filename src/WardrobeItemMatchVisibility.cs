/*
 * Specializes BindingMatchVisibility for wardrobe items without adding any members.
 */
using TelroDex.Wardrobe;

public class WardrobeItemMatchVisibility : BindingMatchVisibility<MinifigureWardrobe_Item>
{
}
