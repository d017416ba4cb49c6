using System.Collections.Generic;

namespace TelroDex
{
    /// <summary>
    /// Finds the extremum of the bricks on one axis and tells whether a brick takes it.
    /// </summary>
    public interface ISpatialExtremumAxisChecker
    {
        bool IsRelevantForExclusiveNessCondition { get; }
        void UpdateExtremum(List<Brick> bricks);
        bool IsMatchingExtremum(Brick brick);
    }
}
