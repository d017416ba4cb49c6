using UnityEngine;

/// <summary>
/// Asset describing an item: its id (which inventories and rewards refer to), localisation keys,
/// the sprite id used inside TextMesh Pro texts, and its UI sprite.
/// </summary>
public class ItemConfiguration : ScriptableObject
{
	[SerializeField] string _itemId;
	[SerializeField] string _itemNameLC;
	[SerializeField] string _itemDescriptionLC;
	[SerializeField] string _tmProTextSpriteId;
	[SerializeField] Sprite _uiSprite;

	public string ItemId => _itemId;
	public string ItemNameLC => _itemNameLC;
	public string ItemDescriptionLC => _itemDescriptionLC;
	public string TMProTextSpriteId => _tmProTextSpriteId;
	public Sprite UiSprite => _uiSprite;
}
