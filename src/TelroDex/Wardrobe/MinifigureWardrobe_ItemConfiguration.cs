/*
 * Describes what a wardrobe item puts on the minifigure: its drawer, the item for each binding
 * slot, how much space it takes (0 to 2), and rules for the other drawers it overlaps. When no
 * override is set, the first slot entry supplies the UI sprite, name and description.
 * MinifigureWardrobe_Drawer.PreviewItem compares OccupationChecks against other drawers'
 * OccupationSize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex.Wardrobe
{
    public class MinifigureWardrobe_ItemConfiguration : ScriptableObject
    {
        [SerializeField] [FormerlySerializedAs("_uiSprite")] Sprite _uiSpriteOverride;
        [SerializeField] MinifigureWardrobe_Drawer _drawer;
        [SerializeField] List<MinifigureWardrobeItem_SlotConfig> _items;
        [SerializeField] [Range(0, 2)] private int _occupationSize = 1;
        [SerializeField] private List<MinifigureWardrobeItem_DrawerOverlapConfig> _occupationChecks;

        /// <summary>
        /// The override sprite wins; otherwise the first slot's item sprite is used, and the result
        /// is null when the list is empty or its first entry has no item.
        /// </summary>
        public Sprite UiSprite => _uiSpriteOverride != null 
            ? _uiSpriteOverride
            : _items.Count > 0 && _items[0]?.Item != null
                ? _items[0].Item.UiSprite
                : null;

        public MinifigureWardrobe_Drawer Drawer => _drawer;
        public List<MinifigureWardrobeItem_SlotConfig> Items => _items;
        public int OccupationSize => _occupationSize;
        public List<MinifigureWardrobeItem_DrawerOverlapConfig> OccupationChecks => _occupationChecks;

        public string ItemNameLC => _items.Count > 0 && _items[0]?.Item != null
            ? _items[0].Item.ItemNameLC
            : null;

        public string ItemDescriptionLC => _items.Count > 0 && _items[0]?.Item != null
            ? _items[0].Item.ItemDescriptionLC
            : null;
        
        [Serializable]
        public class MinifigureWardrobeItem_SlotConfig
        {
            [SerializeField] MinifigureItemBinder.BindingSlotType _slot;
            [SerializeField] ItemConfiguration _item;

            public MinifigureItemBinder.BindingSlotType Slot => _slot;
            public ItemConfiguration Item => _item;
        }

        [Serializable]
        public class MinifigureWardrobeItem_DrawerOverlapConfig
        {
            [SerializeField] MinifigureWardrobe_Drawer _drawer;
            /// <summary>
            /// Compared with the OccupationSize of the other drawer's equipped item; an item at or
            /// above this value is replaced by _fallbackItem in preview.
            /// </summary>
            [SerializeField] [Range(0, 2)] int _occupationThreshold = 1;

            [SerializeField] MinifigureWardrobe_Item_Equipable _fallbackItem;

            public MinifigureWardrobe_Drawer Drawer => _drawer;
            public int OccupationThreshold => _occupationThreshold;
            public MinifigureWardrobe_Item_Equipable FallbackItem => _fallbackItem;
        }
    }
}
