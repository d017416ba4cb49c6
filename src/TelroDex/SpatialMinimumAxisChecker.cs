/*
 * Compares the minimum corner of each brick's construction-space bounds on one axis index, and
 * every brick tied at the lowest value matches.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Determines if a brick is the minimum in an specified axis of all valid bricks.
    /// </summary>
    public class SpatialMinimumAxisChecker : ISpatialExtremumAxisChecker
    {
        private readonly int axis;

        private int extremum = 0;

        #region Lifetime

        public SpatialMinimumAxisChecker(int axis)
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
            // Seeded with int.MaxValue. For example, minima 2, -1 and -1 give -1, and two bricks
            // then match; an empty list leaves int.MaxValue.
            extremum = bricks.Aggregate(int.MaxValue, (a, b) => Mathf.Min(a, b.Bounds_CS.min[axis]));
        }

        bool ISpatialExtremumAxisChecker.IsMatchingExtremum(Brick brick)
        {
            return brick.Bounds_CS.min[axis] == extremum;
        }

        #endregion

    }
}
