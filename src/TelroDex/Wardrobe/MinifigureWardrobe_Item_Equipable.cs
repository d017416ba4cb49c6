/*
 * Marks wardrobe items that drawers can equip; it adds no members.
 */
namespace TelroDex.Wardrobe
{
    public class MinifigureWardrobe_Item_Equipable: MinifigureWardrobe_Item
    {
    }
}
