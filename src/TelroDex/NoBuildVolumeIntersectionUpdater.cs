using System;
using System.Collections.Generic;
using System.Linq;

namespace TelroDex
{
    /// <summary>
    /// Re-evaluates which bricks intersect a no-build volume after bricks changed. A changed brick
    /// that carries a no-build volume itself may affect every brick, so then all are updated.
    /// </summary>
    public static class NoBuildVolumeIntersectionUpdater
    {
        /// <summary>
        /// Raised for every brick whose intersection state flipped.
        /// </summary>
        public static event Action<Brick> NoBuildVolumeIntersectionUpdated;

        public static void UpdateNoBuildVolumeIntersection(Brick changedBrick, IEnumerable<Brick> allBricks)
        {
            UpdateNoBuildVolumeIntersection(new[] { changedBrick }, allBricks);
        }

        public static void UpdateNoBuildVolumeIntersection(IEnumerable<Brick> changedBricks, IEnumerable<Brick> allBricks)
        {
            var bricks = changedBricks.Any(x => x.hasNoBuildVolume) ? allBricks.Union(changedBricks) : changedBricks;
            foreach (var brick in bricks.ToList())
            {
                if (brick.UpdateNoBuildVolumeIntersection())
                    NoBuildVolumeIntersectionUpdated?.Invoke(brick);
            }
        }
    }
}
