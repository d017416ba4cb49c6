/*
 * Wardrobe drawer asset holding one equipped item and an optional preview for a category of
 * minifigure parts. The equipped item is mirrored into the SerializedWardrobeDrawer passed to
 * Init, so Init must run before any equip; the preview lives only in memory. PreviewItem also
 * applies occupation rules by previewing fallback items in other drawers. EquipPreviewedItem turns
 * an equipable preview into the equipped item.
 */
using TelroDex.UI;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ProtoBufModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace TelroDex.Wardrobe
{
    public class MinifigureWardrobe_Drawer : ScriptableObject
    {
        [SerializeField] string          _drawerId;
        [SerializeField] Sprite          _uiSprite;

        [SerializeField] MinifigureWardrobe_Item_Equipable fallbackWardrobeItem;

        public string DrawerId => _drawerId;
        public Sprite UiSprite => _uiSprite;

        private MinifigureWardrobe_Item_Equipable _currentMinifigureWardrobeItem;
        /// <summary>
        /// Every assignment writes the item id, or null, into the serialized drawer from Init,
        /// which is how equips reach saved data.
        /// </summary>
        public MinifigureWardrobe_Item_Equipable CurrentMinifigureWardrobeItem
        {
            get => _currentMinifigureWardrobeItem;
            private set
            {
                _currentMinifigureWardrobeItem = value;
                serializedWardrobeDrawer.wardrobeItemId = value?.Id;
            }
        }

        public MinifigureWardrobe_Item CurrentMinifigureWardrobeItemPreview { get; private set; }

        private SerializedWardrobeDrawer serializedWardrobeDrawer;

        public void Init(SerializedWardrobeDrawer serializedDrawer)
        {
            if (serializedDrawer == null)
                CSDebug.LogError("SerializedDrawer is null!");

            serializedWardrobeDrawer = serializedDrawer;
            ResetPreview();

            // The current item left over from earlier use of this asset is kept; only a null
            // current item is replaced by the fallback item.
            if (CurrentMinifigureWardrobeItem == null)
                CurrentMinifigureWardrobeItem = fallbackWardrobeItem;
        }

        internal void PreviewItem(
            MinifigureWardrobe_Item item)
        {
            // When item is null, re-equip the current or fallback item
            if (item == null)
                item = fallbackWardrobeItem;

            // Don't preview items that would fallback on the minifigure as preview (null)
            if (CurrentMinifigureWardrobeItem == item)
                CurrentMinifigureWardrobeItemPreview = null;
            else
                CurrentMinifigureWardrobeItemPreview = item;
            
            if (item == null)
                return;
            
            using (Initializer.Lock())
            {
                // For each overlap rule, if the other drawer's equipped item is missing, has no
                // configuration, or occupies at least the threshold, that drawer previews the
                // rule's fallback item. For example, with threshold 1, an equipped item of size 2
                // forces the fallback while one of size 0 stays.
                foreach (var checks in item.Configuration.OccupationChecks)
                {
                    var otherItem = checks.Drawer.CurrentMinifigureWardrobeItem;
                    if (otherItem == null || otherItem.Configuration == null ||
                        otherItem.Configuration.OccupationSize >= checks.OccupationThreshold)
                        checks.Drawer.PreviewItem(checks.FallbackItem);
                }
            }
        }

        internal void EquipPreviewedItem()
        {
            // A null or non-equipable preview changes nothing; otherwise the preview becomes the
            // equipped item and is cleared.
            if (CurrentMinifigureWardrobeItemPreview == null || !(CurrentMinifigureWardrobeItemPreview is MinifigureWardrobe_Item_Equipable item))
                return;

            CurrentMinifigureWardrobeItem = item;
            ResetPreview();
        }

        internal void ResetPreview()
        {
            CurrentMinifigureWardrobeItemPreview = null;
        }
    }

    public class MinifigureWardrobe_Drawer_DefaultValueRootBinding : DefaultValueRootBinding<MinifigureWardrobe_Drawer>
    {
    }
}
