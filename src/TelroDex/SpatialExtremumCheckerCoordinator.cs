/*
 * Recomputes all registered extremum checkers at most once per frame, after something relevant has
 * changed. Handlers for brick-graph updates, newly registered checkers, the selected construction
 * spot and the manipulated brick's validity only set a dirty flag. LateUpdate then filters the
 * selected spot's active bricks and gives each checker its three axis checkers from a shared
 * static table. It refreshes their extrema, lets all checkers claim, passes the unclaimed rest to
 * the exclusiveness test and raises UpdatedCheckers. Axis checker instances are shared by all
 * checkers wanting the same extremum on the same axis, so each extremum is computed once per
 * refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class SpatialExtremumCheckerCoordinator : InitializationBehaviour
    {
        #region State

        /// <summary>
        /// These lists are reused between refreshes and cleared at the start of each LateUpdate
        /// pass.
        /// </summary>
        private readonly List<Brick> totalClaimedBricks = new List<Brick>();
        private readonly List<Brick> validBricks = new List<Brick>();
        private readonly List<Brick> totalNonClaimedBricks = new List<Brick>();
        private readonly List<ISpatialExtremumAxisChecker> totalUsedCheckers = new List<ISpatialExtremumAxisChecker>();

        private bool dirty;

        #endregion

        #region Serialized

        [SerializeField] private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";
        [Injected] private IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;

        [Injected] private ConstructionChangedEventHandler constructionChangedEventHandler;
        [Injected] private SpatialExtremumCheckerRegistry spatialExtremumCheckerRegistry;

        [SerializeField] private string selectedConstructionSpotBindingName;
        [Injected] private IBinding<ConstructionSpot> selectedConstructionSpotBinding;

        #endregion

        #region Events

        public event Action UpdatedCheckers;

        #endregion

        #region Constants

        /// <summary>
        /// Indexed first by axis 0 to 2, then by the extremum wanted on that axis.
        /// </summary>
        private static readonly Dictionary<SpatialExtremum, ISpatialExtremumAxisChecker>[] axisToExtremumToAxisChecker;

        #endregion

        #region Static Construcotr

        /// <summary>
        /// Minimum and maximum checkers are created once per axis and reused by all checkers; a
        /// single DontCare instance serves all three axes.
        /// </summary>
        static SpatialExtremumCheckerCoordinator()
        {
            axisToExtremumToAxisChecker = new Dictionary<SpatialExtremum, ISpatialExtremumAxisChecker>[3];

            axisToExtremumToAxisChecker[0] = new Dictionary<SpatialExtremum, ISpatialExtremumAxisChecker>
            {
                {SpatialExtremum.DontCare, SpatialDontCareAxisChecker.instance},
                {SpatialExtremum.GlobalMinimum, new SpatialMinimumAxisChecker(0)},
                {SpatialExtremum.GlobalMaximum, new SpatialMaximumAxisChecker(0)},
            };
            axisToExtremumToAxisChecker[1] = new Dictionary<SpatialExtremum, ISpatialExtremumAxisChecker>
            {
                {SpatialExtremum.DontCare, SpatialDontCareAxisChecker.instance},
                {SpatialExtremum.GlobalMinimum, new SpatialMinimumAxisChecker(1)},
                {SpatialExtremum.GlobalMaximum, new SpatialMaximumAxisChecker(1)},
            };
            axisToExtremumToAxisChecker[2] = new Dictionary<SpatialExtremum, ISpatialExtremumAxisChecker>
            {
                {SpatialExtremum.DontCare, SpatialDontCareAxisChecker.instance},
                {SpatialExtremum.GlobalMinimum, new SpatialMinimumAxisChecker(2)},
                {SpatialExtremum.GlobalMaximum, new SpatialMaximumAxisChecker(2)},
            };
        }

        #endregion

        #region Lifetime

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                base.GetService(out selectedConstructionSpotBinding, name: selectedConstructionSpotBindingName),
                base.GetService(out constructionChangedEventHandler),
                base.GetService(out spatialExtremumCheckerRegistry),
                base.GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName, false, true, true)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            constructionChangedEventHandler.AfterBrickGraphUpdated += ConstructionChangedEventHandler_AfterBrickGraphUpdated;

            spatialExtremumCheckerRegistry.ElementAdded += SpatialExtremumCheckerRegistry_ElementAdded;

            manipulatedBrickMetaBinding.DataChanged += ManipulatedBrickMetaBinding_DataChanged;

            selectedConstructionSpotBinding.DataChanged += SelectedConstructionSpotBinding_DataChanged;

            // Forces a full refresh on the first LateUpdate after enabling.
            dirty = true;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            if (constructionChangedEventHandler != null)
            {
                constructionChangedEventHandler.AfterBrickGraphUpdated -= ConstructionChangedEventHandler_AfterBrickGraphUpdated;
            }

            if (spatialExtremumCheckerRegistry != null)
            {
                spatialExtremumCheckerRegistry.ElementAdded -= SpatialExtremumCheckerRegistry_ElementAdded;
            }

            manipulatedBrickMetaBinding.DataChanged -= ManipulatedBrickMetaBinding_DataChanged;

            selectedConstructionSpotBinding.DataChanged -= SelectedConstructionSpotBinding_DataChanged;
        }

        #endregion

        #region Event handling

        private void ManipulatedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
        {
            // Only a change of the Valid flag triggers a refresh; other changes to the manipulated
            // brick's data are ignored.
            if (before.Valid != after.Valid)
                dirty = true;
        }

        private void SpatialExtremumCheckerRegistry_ElementAdded(SpatialExtremumChecker a)
        {
            dirty = true;
        }

        private void SelectedConstructionSpotBinding_DataChanged(ConstructionSpot before, ConstructionSpot after)
        {
            dirty = true;
        }

        private void ConstructionChangedEventHandler_AfterBrickGraphUpdated(ConstructionSpot constructionSpot)
        {
            dirty = true;
        }

        #endregion

        private void LateUpdate()
        {
            if (!dirty)
                return; // early exit -> not dirty

            // Cleared before the null check. With no selected spot the lists stay empty,
            // UpdatedCheckers is not raised, and nothing reruns until the next event.
            dirty = false;

            totalClaimedBricks.Clear();
            totalNonClaimedBricks.Clear();
            validBricks.Clear();

            var constructionSpot = selectedConstructionSpotBinding.Data;
            if (constructionSpot == null)
                return;

            // The order matters: extrema need the valid bricks, and axis checkers must be assigned
            // before their extrema are refreshed and before any checker claims bricks.
            validBricks.AddRange(constructionSpot.ActiveBricks.Where(IsValidBrick));
            UpdateUsedCheckers();
            UpdateExtremaInCheckers();

            foreach (var extremumChecker in spatialExtremumCheckerRegistry.Elements)
            {
                extremumChecker.ClaimBricks(validBricks, totalClaimedBricks);
            }

            // Unclaimed bricks are known only after every checker has claimed, so exclusiveness
            // runs in a second pass.
            totalNonClaimedBricks.AddRange(validBricks.Except(totalClaimedBricks));

            foreach (var extremumChecker in spatialExtremumCheckerRegistry.Elements)
            {
                extremumChecker.ApplyExclusivenessCondition(totalNonClaimedBricks);
            }

            UpdatedCheckers?.Invoke();
        }

        /// <summary>
        /// Build anchors and non-modifiable level bricks are always valid, and simulation-only
        /// anchors never are. Any other brick needs a path to an anchor and must lie fully inside
        /// the build volume or in a micro spot. It must also not intersect a no-build volume.
        /// </summary>
        private bool IsValidBrick(Brick brick)
        {
            if (brick.IsBuildAnchor)
                return true;

            if (brick.IsSimulateAnchor && !brick.IsBuildAnchor)
            {
                // never accept simulation bricks that are not buildable
                return false;
            }

            if (brick.Source == Brick.BrickSource.LevelBrick_NonModifiable)
                return true;

            if (brick.HasPathToAnchor)
                if ((brick.IsCompletelyInsideBuildVolume
                     || brick.IsInMicroSpot))
                    return !brick.IsIntersectingNoBuildVolume;

            return false;
        }

        private void UpdateUsedCheckers()
        {
            // Each checker's list is cleared and refilled with exactly three entries, one per
            // axis, so AxisCheckers[k] is the checker for axis k.
            totalUsedCheckers.Clear();

            foreach (var spatialExtremumChecker in spatialExtremumCheckerRegistry.Elements)
            {
                var spatialExtremumConfiguration = spatialExtremumChecker.SpatialExtremumConfiguration;
                var checkerList = spatialExtremumChecker.AxisCheckers;
                checkerList.Clear();

                for (int k = 0; k < 3; k++)
                {
                    var extremumToAxisChecker = axisToExtremumToAxisChecker[k];
                    var extremum = spatialExtremumConfiguration[k];

                    // An extremum with no key in this axis's table makes the dictionary indexer
                    // throw.
                    var axisChecker = extremumToAxisChecker[extremum];

                    checkerList.Add(axisChecker);
                    totalUsedCheckers.AddDistinct(axisChecker);
                }
            }
        }

        /// <summary>
        /// Each used axis checker recomputes its extremum over validBricks, the same bricks the
        /// checkers then claim from.
        /// </summary>
        private void UpdateExtremaInCheckers()
        {
            foreach (var axisChecker in totalUsedCheckers)
            {
                axisChecker.UpdateExtremum(validBricks);
            }
        }
    }
}
