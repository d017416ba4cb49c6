/*
 * Decides whether the construction satisfies every BrickInterface found under this object.
 * Construction graph updates, and changes in the validity of the manipulated brick, only set a
 * dirty flag. LateUpdate then runs UpdateAchieved at most once per frame. UpdateAchieved gathers
 * the grid-aligned world positions of the up and down studs of active, non-anchor bricks, hands
 * both sets to each interface and combines their Fulfilled flags. While a valid brick is being
 * manipulated, the result can only clear Achieved, never set it.
 */
namespace TelroDex
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using ZALVETIA.Essentials;
    using ZALVETIA.MRBPhysics;

    public class FinishCriteria_BrickInterfaces : ALevelFinishCriteria
    {
        [SerializeField]
        private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

        /// <summary>
        /// This is filled once, after the awaited services resolve, and UpdateAchieved reads it on
        /// every evaluation.
        /// </summary>
        private BrickInterface[] brickInterfaces;
        [Injected]
        private ConstructionSpot constructionSpot;
        [Injected]
        private IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;
        [Injected]
        private ConstructionChangedEventHandler constructionChangedEventHandler;

        /// <summary>
        /// Both sets are reused across evaluations and cleared at the start of each one.
        /// </summary>
        private HashSet<Vector3Int> downStudPositions = new HashSet<Vector3Int>();
        private HashSet<Vector3Int> upStudPositions = new HashSet<Vector3Int>();

        private bool dirty = false;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out constructionSpot),
                GetService(out constructionChangedEventHandler),
                GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName)
            );

            // The true argument also picks up interfaces on inactive children.
            brickInterfaces = GetComponentsInChildren<BrickInterface>(true);
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            constructionChangedEventHandler.AfterBrickGraphUpdated += ConstructionChangedEventHandler_AfterBrickGraphUpdated;
            manipulatedBrickMetaBinding.DataChanged += ManipulatedBrickMetaBinding_DataChanged;
            // Forces one evaluation on the next LateUpdate after enabling, because no event may
            // arrive until the construction changes.
            dirty = true; // just in case..
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            if (constructionChangedEventHandler != null)
            {
                constructionChangedEventHandler.AfterBrickGraphUpdated -= ConstructionChangedEventHandler_AfterBrickGraphUpdated;
            }
            manipulatedBrickMetaBinding.DataChanged -= ManipulatedBrickMetaBinding_DataChanged;
        }

        #region event handler

        private void ManipulatedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
        {
            // Only a flip of Valid triggers re-evaluation; other changes to the binding's data are
            // ignored.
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
            if (!dirty) return;
            // The flag is cleared before evaluating, so events raised during the update still
            // schedule another pass next frame.
            dirty = false;
            UpdateAchieved();
        }

        #endregion

        public override void UpdateAchieved()
        {
            base.UpdateAchieved();

            // When the base class reports false, the stud sets and the interfaces' states stay as
            // they were.
            if (!ShouldUpdateAchieved)
            {
                return;
            }

            using (TordeRelProfiling.Profile("[FinishCriteria_BrickInterfaces] LateUpdate"))
            {
                upStudPositions.Clear();
                downStudPositions.Clear();

                // BuildBeneath interfaces need up studs and BuildAbove interfaces need down studs.
                // A set is gathered only when some interface needs it; otherwise it stays empty.
                bool anyBrickInterfaceExpectedUpStuds = brickInterfaces.Any(x =>
                    x.Directions.HasFlag(BrickInterface.InterfaceDirection.BuildBeneath));
                bool anyBrickInterfaceExpectedDownStuds = brickInterfaces.Any(x =>
                    x.Directions.HasFlag(BrickInterface.InterfaceDirection.BuildAbove));

                // Anchor bricks and inactive bricks never contribute studs.
                foreach (var brick in constructionSpot.ActiveBricks.Where(x => !x.IsAnchor && x.IsBrickActive))
                {
                    if (anyBrickInterfaceExpectedUpStuds)
                    {
                        var transform = brick.transform;

                        var upStuds = brick.BrickConfiguration.UpStuds;

                        foreach (var upStud in upStuds.studs)
                        {
                            // transform the local stud position in global space
                            upStudPositions.Add(transform.TransformPoint(upStud).AlignWithGrid());
                        }
                    }

                    if (anyBrickInterfaceExpectedDownStuds)
                    {
                        var transform = brick.transform;

                        var downStuds = brick.BrickConfiguration.DownStuds;

                        foreach (var downStud in downStuds.studs)
                        {
                            // transform the local stud position in global space
                            downStudPositions.Add(transform.TransformPoint(downStud).AlignWithGrid());
                        }
                    }
                }

                brickInterfaces.ForEach(x => { x.UpdateFulfilled(upStudPositions, downStudPositions); });

                // All returns true on an empty array, so a criterion with no interfaces counts as
                // fulfilled.
                bool allInterfacesFulfilled = brickInterfaces.All(x => x.Fulfilled);

                // During a valid manipulation, an unfulfilled result clears Achieved but a
                // fulfilled one leaves it unchanged. For example, if Achieved is false and every
                // interface is fulfilled, it stays false until Valid flips and the flag is set
                // again.
                if (manipulatedBrickMetaBinding.IsBound)
                {
                    if (manipulatedBrickMetaBinding.Data.Valid)
                    {
                        if (!allInterfacesFulfilled) Achieved = false;
                        return;
                    }
                }

                Achieved = allInterfacesFulfilled;
            }
        }
    }
}
