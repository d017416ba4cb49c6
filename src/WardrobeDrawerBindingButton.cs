/*
 * Specializes SetBindingDataButton for wardrobe drawers without adding any members.
 */
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;


public class WardrobeDrawerBindingButton : SetBindingDataButton<MinifigureWardrobe_Drawer>
{
}
