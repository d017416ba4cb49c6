/*
 * Compares the maximum corner of each brick's construction-space bounds on one axis index, and
 * every tied brick matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Determines if a brick is the maximum in an specified axis of all valid bricks.
    /// </summary>
    public class SpatialMaximumAxisChecker : ISpatialExtremumAxisChecker
    {
        private readonly int axis;

        private int extremum = 0;

        #region Lifetime

        public SpatialMaximumAxisChecker(int axis)
        {
            this.axis = axis;
        }

        #endregion

        #region State

        bool ISpatialExtremumAxisChecker.IsRelevantForExclusiveNessCondition => true;

        #endregion

        #region Operations

        void ISpatialExtremumAxisChecker.UpdateExtremum(List<Brick> bricks)
        {
            // Seeded with int.MinValue. For example, maxima 4, 7 and 7 give 7, and two bricks then
            // match; an empty list leaves int.MinValue.
            extremum = bricks.Aggregate(int.MinValue, (a, b) => Mathf.Max(a, b.Bounds_CS.max[axis]));
        }

        bool ISpatialExtremumAxisChecker.IsMatchingExtremum(Brick brick)
        {
            return brick.Bounds_CS.max[axis] == extremum;
        }

        #endregion

    }
}
