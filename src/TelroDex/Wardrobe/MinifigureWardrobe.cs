/*
 * Coordinates the minifigure's outfit: it loads the equipped item for each drawer from the
 * minifigure profile for the selected wardrobe slot, keeps preview choices on the drawers, and
 * applies or resets them. Awake waits for the profile and the slot binding, then groups the item
 * list by drawer for the view. When the slot binding changes, each drawer is re-initialized from
 * its saved data and its equipped item restored. ApplyModifications commits previews and saves the
 * profile, and EquipMinifigure pushes each drawer's preview or equipped item into a
 * MinifigureItemBinder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;
using ProtoBufModel;
using UnityEngine;

namespace TelroDex.Wardrobe
{
    public class MinifigureWardrobe : SingletonInitializationBehaviour<MinifigureWardrobe>
    {
        [SerializeField] List<MinifigureWardrobe_Drawer> _wardrobeDrawers = new List<MinifigureWardrobe_Drawer>();
        [SerializeField] List<MinifigureWardrobe_Item>   _wardrobeItems   = new List<MinifigureWardrobe_Item>();

        public List<MinifigureWardrobe_Drawer> WardrobeDrawers => _wardrobeDrawers;
        public List<MinifigureWardrobe_Item>   WardrobeItems   => _wardrobeItems;

        [Injected] MinifigureProfile           minifigureProfile;
        [Injected] RootBinding<int>            selectedMinifigureSlotBinding;
        [SerializeField] string selectedMinifigureSlotBindingName;

        bool changeLock;

        #region Overrides of InitBehaviour
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out minifigureProfile),
                GetService(out selectedMinifigureSlotBinding, selectedMinifigureSlotBindingName));
            CacheAndOrderItems();
        }

        Dictionary<MinifigureWardrobe_Drawer, List<MinifigureWardrobe_Item>> wardrobeItemsLookup;

        /// <summary>
        /// Builds the drawer-to-items lookup used by GetDrawerItems, dropping null entries and
        /// duplicates within each drawer.
        /// </summary>
        private void CacheAndOrderItems()
        {
            // The OrderBy key sorts false before true, so items with a reward requirement come
            // first, then each group is sorted by configuration name. For example, a gated Hat and
            // an ungated Cap come out as Hat, Cap.
            wardrobeItemsLookup = WardrobeItems
                .Where(x => x != null)
                .GroupBy(x => x.Configuration.Drawer)
                .ToDictionary(x => x.ElementAt(0).Configuration.Drawer, x =>
                    x.Distinct()
                        .OrderBy(a => string.IsNullOrWhiteSpace(a.RewardRequirement))
                        .ThenBy(b => b.Configuration.name)
                        .ToList());
        }

        /// <summary>
        /// Matches on this exact configuration instance and returns null when no matching item is
        /// equipable.
        /// </summary>
        internal MinifigureWardrobe_Item_Equipable GetEquipableByConfig(
            MinifigureWardrobe_ItemConfiguration configuration)
            => WardrobeItems.FirstOrDefault(x => x.Configuration == configuration &&
                                                 x is MinifigureWardrobe_Item_Equipable) as
                MinifigureWardrobe_Item_Equipable;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // While changeLock is set, OnServiceChanged returns at once, so pushing the saved slot
            // id into the binding does not trigger a drawer reload during enable.
            changeLock = true;
            selectedMinifigureSlotBinding.SetImmediate(minifigureProfile.SerializedMinifigure.selectedWardrobeSlotId);
            changeLock = false;
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (changeLock) return;

            if (!selectedMinifigureSlotBinding.IsBound)
                return;

            minifigureProfile.GetMinifigureWardrobe(selectedMinifigureSlotBinding.Data, out var serializedWardrobe);

            minifigureProfile.SetSelectedMinifigureWardrobeSlot(selectedMinifigureSlotBinding.Data);

            using (Initializer.Lock())
            {
                foreach (var wardrobeDrawer in WardrobeDrawers)
                {
                    MinifigureWardrobe_Item_Equipable item = null;
                    SerializedWardrobeDrawer serializedDrawer = null;
                    try
                    {
                        if (!minifigureProfile.GetMinifigureWardrobeDrawer(serializedWardrobe, wardrobeDrawer.DrawerId,
                            out serializedDrawer))
                            continue;

                        if (string.IsNullOrWhiteSpace(serializedDrawer.wardrobeItemId))
                            continue;

                        var wardrobeItem =
                            WardrobeItems.FirstOrDefault(x => x.Id == serializedDrawer.wardrobeItemId);
                        if (wardrobeItem == null)
                            continue;

                        item = wardrobeItem as MinifigureWardrobe_Item_Equipable;
                    }
                    finally
                    {
                        // The finally block runs even when continue skips a drawer, so a drawer
                        // whose saved item id is empty, unknown or not equipable is still
                        // initialized with item left null. PreviewItem then swaps in the fallback
                        // item, and EquipPreviewedItem equips it unless it is already current.
                        wardrobeDrawer.Init(serializedDrawer);
                        wardrobeDrawer.PreviewItem(item);
                        wardrobeDrawer.EquipPreviewedItem();
                    }
                }
            }

            SetChanged();
        }

        /// <summary>
        /// True when any drawer holds a preview that differs from its equipped item, since
        /// PreviewItem stores null when the chosen item is already equipped.
        /// </summary>
        public bool HasModifications => WardrobeDrawers.Any(x => x.CurrentMinifigureWardrobeItemPreview != null);
#endregion

        #region WardrobeController
        public void PreviewItem(MinifigureWardrobe_Item item)
        {
            // The item's own configuration picks the drawer, and that drawer may also preview
            // fallback items in the drawers it overlaps.
            item.Configuration.Drawer.PreviewItem(item);
            SetChanged();
        }

        public void ResetPreview()
        {
            WardrobeDrawers.ForEach(x => x.ResetPreview());
            SetChanged();
        }

        public void ApplyModifications()
        {
            // Drawers whose preview is null or not equipable keep their current item. Each equip
            // writes the item id into the serialized drawer data the profile handed out, so saving
            // afterwards persists it.
            WardrobeDrawers.ForEach(x => x.EquipPreviewedItem());
            ProfilesHandler.instance.SaveProfile();
            SetChanged();
        }
        #endregion

        #region View

        public List<MinifigureWardrobe_Item> GetDrawerItems(MinifigureWardrobe_Drawer drawer)
        {
            // Returns null for a drawer that has no items in the list.
            if (!wardrobeItemsLookup.TryGetValue(drawer, out var items))
                return null;

            return items;
        }

        /// <summary>
        /// For each drawer, the preview wins when preview is true and one exists; otherwise the
        /// equipped item is used, and drawers with neither are skipped, leaving their binder slots
        /// untouched. Each slot entry is written to the binder in drawer order, so a later drawer
        /// overwrites an earlier one on a shared slot.
        /// </summary>
        public void EquipMinifigure(
            MinifigureItemBinder     binder,
            bool preview)
        {
            for (int i = 0; i < WardrobeDrawers.Count; i++)
            {
                var drawer = WardrobeDrawers[i];

                MinifigureWardrobe_Item item = null;
                if (preview)
                    item = drawer.CurrentMinifigureWardrobeItemPreview;

                if (item == null)
                    item = drawer.CurrentMinifigureWardrobeItem;

                if (item == null)
                    continue;

                foreach (var config in item.Configuration.Items)
                    binder.SetItem(config.Slot, config.Item);
            }
        }
        #endregion
    }
}
