/*
 * Maps the bound wardrobe item to its localization key for either its name or its description, as
 * chosen by keyType. An unbound source or an unknown type gives an empty string.
 */
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;

public class WardrobeItemToLokaKeyBinding : BindingToBinding<MinifigureWardrobe_Item, string>
{
	public enum KeyType
	{
		Name,
		Description
	}
	[SerializeField]
	KeyType keyType;
	#region Methods
	protected override string GetData() => !Source.IsBound ? "" : keyType switch
	{
		KeyType.Name => Source.Data.Configuration.ItemNameLC,
		KeyType.Description => Source.Data.Configuration.ItemDescriptionLC,
		_ => ""
	};
	#endregion
}
