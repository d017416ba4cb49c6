/*
 * Axis checker for axes with no extremum requirement. It matches every brick, keeps no state and
 * is ignored by the exclusiveness test, so one shared instance serves all axes.
 */
using System.Collections.Generic;

namespace TelroDex
{
    public class SpatialDontCareAxisChecker : ISpatialExtremumAxisChecker
    {
        public static readonly SpatialDontCareAxisChecker instance = new SpatialDontCareAxisChecker();

        #region State

        bool ISpatialExtremumAxisChecker.IsRelevantForExclusiveNessCondition => false;

        #endregion

        #region Operations

        void ISpatialExtremumAxisChecker.UpdateExtremum(List<Brick> bricks)
        {
            // noop
        }

        bool ISpatialExtremumAxisChecker.IsMatchingExtremum(Brick brick) => true;

        #endregion
    }
}
