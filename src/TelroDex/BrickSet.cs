/*
 * Defines brick sets as assets that list shape-and-colour counts, plus the components that expose
 * them. BrickSetHandler reads the first set from a list binding, keeps one entry per shape and
 * colour, and answers palette queries for remaining counts by subtracting bricks already taken out
 * of palettes. BrickSetHandlerToBrickShapeAndColorCountBinding looks entries up in that handler,
 * BrickSetPaletteHandler draws a cheat GUI list for picking the selected set, and BrickSetRebinder
 * passes a set binding through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;

namespace TelroDex
{
    public class BrickSet : ScriptableObject
    {
        [SerializeField]
        List<BrickShapeAndColorCount> bricks = new();

        public List<BrickShapeAndColorCount> Bricks => this.bricks;
    }

    public class BrickSetBindingMatchVisibility : BindingMatchVisibility<BrickSet>
    {
    }

    public class BrickSetDefaultValueRootBinding : DefaultValueRootBinding<BrickSet>
    {
    }

    public class BrickSetHandler : InitializationBehaviour
    {
        [Serializable]
        public class BrickSetConfiguration
        {
            [SerializeField]
            BrickSet _brickSet;
            public BrickSet BrickSet => _brickSet;
        }
        [Injected]
        private Binding<List<BrickSet>> brickSetsBinding;
        [SerializeField]
        string brickSetsBindingName;
        [Injected]
        private ConstructionSpot constructionSpot;
        [Injected]
        private ConstructionsProfile constructionsProfile;

        /// <summary>
        /// Holds one entry per shape and colour; it stays empty until a bound, non-empty set list
        /// has been read in AwakeEx.
        /// </summary>
        public List<BrickShapeAndColorCount> Bricks { get; private set; } = new();


        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out constructionSpot),
                GetService(out brickSetsBinding, brickSetsBindingName),
                GetService(out constructionsProfile)
            );

            UpdateAvailableBrickSets();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            constructionsProfile.SlotSandboxChanged += ConstructionsProfile_SlotSandboxChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            constructionsProfile.SlotSandboxChanged -= ConstructionsProfile_SlotSandboxChanged;
        }

        /// <summary>
        /// A sandbox change for this spot marks every entry as changed, so that bound counts
        /// recompute.
        /// </summary>
        private void ConstructionsProfile_SlotSandboxChanged(string spotName, string slotName)
        {
            if (spotName != constructionSpot.name)
                return;
            Bricks.ForEach(x => x.SetChanged());
        }

        private void UpdateAvailableBrickSets()
        {
            // NOTE: currently not dynamically updatable and only uses entry 0
            if (brickSetsBinding == null || !brickSetsBinding.IsBound)
                return;
            if (brickSetsBinding.Data.Count == 0)
                return;
            // Grouping keeps only the first entry per shape and colour; for example, two entries
            // for the same brick with counts 3 and 5 leave only the count-3 entry.
            var groups = brickSetsBinding.Data.First().Bricks.GroupBy(x => x.ShapeAndColor);
            Bricks = new List<BrickShapeAndColorCount>(groups.Count());
            foreach (var group in groups)
            {
                Bricks.Add(group.ElementAt(0));
            }
        }

        /// <summary>
        /// In sandbox mode, a missing entry or a limit of zero or less returns 1, so the palette
        /// stays unlimited; otherwise the result is the larger of Count and SandboxLimit minus the
        /// palette bricks already placed, so Count 4, limit 10 and 3 placed gives 7. Outside
        /// sandbox mode, the result is Count minus placed, and 0 for an unknown shape.
        /// </summary>
        public int GetRemainingBrickCount(BrickShapeAndColor shapeAndColor)
        {
            var shapeAndColorCount = Bricks.FirstOrDefault(x => x.ShapeAndColor == shapeAndColor);
            if (constructionSpot.SandboxModeOn)
            {
                return shapeAndColorCount == null
                    ? 1
                    : shapeAndColorCount.SandboxLimit <= 0
                        ? 1
                        : Mathf.Max(shapeAndColorCount.Count, shapeAndColorCount.SandboxLimit) // if loaded brickSet is too big, still allow to increase back to initial size
                            - constructionSpot.ActiveBricks.Count(x => x.Source == Brick.BrickSource.Palette && x.ShapeAndColor == shapeAndColor && !x.InPalette);
            }
            return shapeAndColorCount == null
                ? 0
                : shapeAndColorCount.Count
                    - constructionSpot.ActiveBricks.Count(x => x.Source == Brick.BrickSource.Palette && x.ShapeAndColor == shapeAndColor && !x.InPalette);
        }

        /// <summary>
        /// Unknown shapes are ignored; otherwise listeners of the matching entry are notified.
        /// </summary>
        public void SetPaletteChanged(BrickShapeAndColor shapeAndColor)
        {
            var shapeAndColorCount = Bricks.FirstOrDefault(x => x.ShapeAndColor == shapeAndColor);
            if (shapeAndColorCount == null)
                return;
            shapeAndColorCount.SetChanged();
        }
    }

    public class BrickSetHandlerToBrickShapeAndColorCountBinding : BindingToBinding<BrickShapeAndColor, BrickShapeAndColorCount>
    {
        [Injected]
        private BrickSetHandler brickSetHandler;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out brickSetHandler)
            );
        }
        /// <summary>
        /// Returns null while the source is unbound or when the handler has no entry for that shape
        /// and colour.
        /// </summary>
        protected override BrickShapeAndColorCount GetData()
        {
            if (!Source.IsBound)
            {
                return null;
            }
            return brickSetHandler.Bricks.FirstOrDefault(x => x.ShapeAndColor == Source.Data);
        }
    }

    public class BrickSetListDefaultValueRootBinding : DefaultValueRootBinding<List<BrickSet>>
    {
    }

    public class BrickSetPaletteHandler : InitializationBehaviour
    {
        [SerializeField]
        bool sandboxPalettes;
        [SerializeField]
        Transform palettesParent;
        [SerializeField]
        GameObject brickSetPrefab;
        [SerializeField]
        GameObject palettePrefab;
        [Injected]
        private IBinding<List<BrickSet>> brickSetListBinding;
        [SerializeField]
        string brickSetListBindingName;
        [Injected]
        private RootBinding<BrickSet> selectedBrickSetBinding;
        [SerializeField]
        string selectedBrickSetBindingName;

        [CheatGuiCustomContent]
        ZALVETIA.Essentials.CheatGui.Cursor Draw(ZALVETIA.Essentials.CheatGui.Cursor cursor, bool isRenderPass)
        {
            if (!sandboxPalettes)
                return cursor;
            if (brickSetListBinding.IsNull())
            {
                brickSetListBinding = Injection.Get<IBinding<List<BrickSet>>>(this, brickSetListBindingName);
            }
            if (!brickSetListBinding.IsBound)
                return cursor;
            if (selectedBrickSetBinding.IsNull())
            {
                selectedBrickSetBinding = Injection.Get<RootBinding<BrickSet>>(this, selectedBrickSetBindingName);
            }
            var style = new GUIStyle(CheatGui.buttonStyle);
            style.alignment = TextAnchor.MiddleLeft;
            for (int i = 0; i < brickSetListBinding.Data.Count; i++)
            {
                var brickSet = brickSetListBinding.Data[i];
                var pos = cursor.Allocate(CheatGui.lineHeight);
                if (isRenderPass)
                {
                    if (i % 2 == 0)
                    {
                        GUI.Box(pos, "", CheatGui.listItemDarkening);
                    }
                    if (GUI.Button(pos, brickSet.name, style))
                    {
                        selectedBrickSetBinding.SetImmediate(brickSet);
                    }
                }
            }
            return cursor;
        }
    }
    public class BrickSetRebinder : BindingToBinding<BrickSet, BrickSet>
    {
        protected override BrickSet GetData()
        {
            return Source.Data;
        }
    }
}
