/*
 * Maps the bound wardrobe item to its configuration's UI sprite, or null when unbound.
 */
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;

public class WardrobeItemToSpriteBinding : BindingToBinding<MinifigureWardrobe_Item, Sprite>
{
	#region Methods
	protected override Sprite GetData() => Source.IsBound ? Source.Data.Configuration.UiSprite : null;
	#endregion
}
