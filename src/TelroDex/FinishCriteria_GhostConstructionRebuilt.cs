/*
 * Checks whether the active bricks of the construction spot reproduce a named ghost construction,
 * optionally showing that ghost as children of this transform. On enable it clears those children
 * and looks up the ghost. Only if the ghost exists does it subscribe to construction and
 * manipulated-brick changes and load the visual. Matching is deferred to LateUpdate through a
 * dirty flag, and a missing ghost makes the goal count as achieved every frame.
 */
namespace TelroDex
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using ZALVETIA.Essentials;
    using ZALVETIA.Essentials.States;
    using ZALVETIA.MRBPhysics;

    public class FinishCriteria_GhostConstructionRebuilt : ALevelFinishCriteria
    {
        [SerializeField]
        private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

        [Injected]
        private ConstructionSpot constructionSpot;
        [SerializeField]
        private string ghostConstructionName;
        [SerializeField]
        private bool showGhostConstruction = true;

        [Injected]
        private IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;

        /// <summary>
        /// This buffer is cleared and refilled by the construction spot on every evaluation.
        /// </summary>
        private List<Brick> serializableBricks = new List<Brick>();

        private SerializedConstruction ghostConstruction = null;

        [Injected]
        private ConstructionChangedEventHandler constructionChangedEventHandler;
        private bool dirty = false;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out constructionChangedEventHandler),
                GetService(out constructionSpot),
                GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Removes any ghost visual left from an earlier enable before a new one may be loaded.
            transform.DestroyChildrenImmediate();
            ghostConstruction = constructionSpot.ConstructionSpotConstructions.GetConstruction(ghostConstructionName);

            // Without a ghost nothing is subscribed, and LateUpdate then sets Achieved to true
            // every frame.
            if (ghostConstruction == null) return;

            constructionChangedEventHandler.AfterBrickGraphUpdated += ConstructionChangedEventHandler_AfterBrickGraphUpdated;
            manipulatedBrickMetaBinding.DataChanged += ManipulatedBrickMetaBinding_DataChanged;
            dirty = true; // just to be safe

            // The subscriptions are made before this return, so hiding the ghost still keeps
            // matching active.
            if (!showGhostConstruction) return;
            ConstructionSerializer.RuntimeLoadGhostConstruction(ghostConstruction, transform);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            transform.DestroyChildrenImmediate();

            if (constructionChangedEventHandler != null)
            {
                constructionChangedEventHandler.AfterBrickGraphUpdated -= ConstructionChangedEventHandler_AfterBrickGraphUpdated;
            }
            manipulatedBrickMetaBinding.DataChanged -= ManipulatedBrickMetaBinding_DataChanged;
        }

        #region event handler

        private void ManipulatedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
        {
            if (before.Valid != after.Valid) dirty = true;
        }

        private void ConstructionChangedEventHandler_AfterBrickGraphUpdated(ConstructionSpot constructionSpot)
        {
            dirty = true;
        }

        #endregion

        #region lifecycle methods

        private void LateUpdate()
        {
            if (ghostConstruction == null)
            {
                Achieved = true;
                return;
            }

            if (!dirty) return;
            UpdateAchieved();
        }

        #endregion

        public override void UpdateAchieved()
        {
            base.UpdateAchieved();
            // The flag is cleared here rather than in LateUpdate, so a direct call also consumes a
            // pending request, even when the base class then blocks the update.
            dirty = false;

            if (!ShouldUpdateAchieved)
            {
                return;
            }

            serializableBricks.Clear();
            constructionSpot.GetSerializableBricks(serializableBricks);

            // Every ghost brick must be matched. With 5 ghost bricks, 5 intersecting gives true
            // and 4 gives false. Only active bricks take part in the comparison.
            bool result = ConstructionMatcher.GetIntersectingBricksCount(serializableBricks.Where(x => x.IsBrickActive), ghostConstruction.Bricks) == ghostConstruction.Bricks.Count;

            // While the bound manipulated brick is valid, a mismatch clears Achieved but a match
            // does not set it.
            if (manipulatedBrickMetaBinding.IsBound)
            {
                if (manipulatedBrickMetaBinding.Data.Valid)
                {
                    if (!result) Achieved = false;
                    return;
                }
            }

            Achieved = result;
        }
    }
}
