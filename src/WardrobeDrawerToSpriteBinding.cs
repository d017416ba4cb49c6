/*
 * Maps a bound drawer to its UI sprite, or null when no drawer is bound.
 */
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;

public class WardrobeDrawerToSpriteBinding : BindingToBinding<MinifigureWardrobe_Drawer, Sprite>
{
	#region Methods
	protected override Sprite GetData() => Source.IsBound ? Source.Data.UiSprite : null;
	#endregion
}
