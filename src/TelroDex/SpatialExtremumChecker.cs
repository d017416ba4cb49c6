/*
 * Claims bricks of one configured type that sit at the required extremum on every axis, and
 * reports whether exactly the configured number was found. It adds itself to the registry while
 * enabled. The coordinator fills AxisCheckers and calls ClaimBricks for every registered checker.
 * Only after that does it call ApplyExclusivenessCondition with the bricks no checker claimed.
 * IsFulfilled combines both results from the latest refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class SpatialExtremumChecker : InitializationBehaviour
    {
        #region Dependencies

        [Injected] private SpatialExtremumConfiguration spatialExtremumConfiguration;
        public SpatialExtremumConfiguration SpatialExtremumConfiguration => spatialExtremumConfiguration;

        [Injected] private SpatialExtremumCheckerRegistry spatialExtremumCheckerRegistry;

        #endregion

        #region State

        private readonly List<Brick> claimedBricks = new List<Brick>();
        private bool isExclusivenessConditionFulfilled;

        private List<ISpatialExtremumAxisChecker> axisCheckers = new List<ISpatialExtremumAxisChecker>(3);
        public List<ISpatialExtremumAxisChecker> AxisCheckers => axisCheckers;

        /// <summary>
        /// Requires an exact count; for example, a Count of 2 with only one claimed brick is not
        /// fulfilled.
        /// </summary>
        public bool IsFulfilled => claimedBricks.Count == spatialExtremumConfiguration.Count && isExclusivenessConditionFulfilled;

        #endregion

        #region Lifetime

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                base.GetService(out spatialExtremumConfiguration),
                base.GetService(out spatialExtremumCheckerRegistry));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            spatialExtremumCheckerRegistry.AddDistinct(this);
        }

        protected override void OnDisableEx()
        {
            if (spatialExtremumCheckerRegistry != null)
            {
                spatialExtremumCheckerRegistry.Remove(this);
            }

            base.OnDisableEx();
        }

        #endregion

        public void ClaimBricks(List<Brick> bricks, List<Brick> totalClaimedBricks)
        {
            claimedBricks.Clear();
            var checkedBrickConfiguration = spatialExtremumConfiguration.CheckedBrick.BrickConfiguration;

            // Every axis checker must match, and a DontCare axis always does. If Count is 2 and
            // three bricks share the extremum, the loop stops after the first two, so the third
            // stays unclaimed unless another checker takes it.
            foreach (var brick in bricks)
            {
                if (brick.BrickConfiguration != checkedBrickConfiguration)
                    continue;

                bool isClaimed = true;
                foreach (var axisChecker in AxisCheckers)
                {
                    isClaimed &= axisChecker.IsMatchingExtremum(brick);
                }

                if (isClaimed)
                {
                    claimedBricks.Add(brick);
                    totalClaimedBricks.AddDistinct(brick);
                }

                if (claimedBricks.Count == spatialExtremumConfiguration.Count)
                    return; // early exit -> this checker is not looking for more bricks
            }
        }

        public void ApplyExclusivenessCondition(List<Brick> totalNonClaimedBricks)
        {
            // Reset first, so a non-exclusive configuration, or an exclusive one with no offending
            // brick, counts as fulfilled.
            isExclusivenessConditionFulfilled = true;
            if (!spatialExtremumConfiguration.IsExclusive)
                return; // not needed

            foreach (var brick in totalNonClaimedBricks)
            {
                foreach (var axisChecker in AxisCheckers)
                {
                    // One relevant axis match is enough to fail here, whereas claiming needs every
                    // axis. Every brick that no checker claimed is tested, whatever its
                    // configuration.
                    if (axisChecker.IsRelevantForExclusiveNessCondition && axisChecker.IsMatchingExtremum(brick))
                    {
                        isExclusivenessConditionFulfilled = false;
                        return;
                    }
                }
            }
        }
    }
}
