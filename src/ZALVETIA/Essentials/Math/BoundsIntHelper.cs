using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class BoundsIntHelper
    {
        /// <summary>
        /// The smallest bounds holding all the given ones; default for an empty list.
        /// </summary>
        public static BoundsInt Combine(List<BoundsInt> boundsInts)
        {
            if (boundsInts.Count == 0)
                return default;

            var result = boundsInts[0];
            for (int i = 1; i < boundsInts.Count; i++)
            {
                result = result.Encapsulate(boundsInts[i]);
            }
            return result;
        }

        public static BoundsInt Encapsulate(this BoundsInt a, BoundsInt b)
        {
            var min = Vector3Int.Min(a.min, b.min);
            var max = Vector3Int.Max(a.max, b.max);
            return new BoundsInt(min, max - min);
        }

        /// <summary>
        /// Rounds min and max to whole units.
        /// </summary>
        public static BoundsInt RoundToInt(this Bounds bounds)
        {
            var min = Vector3Int.RoundToInt(bounds.min);
            var max = Vector3Int.RoundToInt(bounds.max);
            return new BoundsInt(min, max - min);
        }

        /// <summary>
        /// True when inner lies completely within outer.
        /// </summary>
        public static bool Contains(BoundsInt outer, BoundsInt inner)
        {
            return inner.xMin >= outer.xMin && inner.yMin >= outer.yMin && inner.zMin >= outer.zMin &&
                   inner.xMax <= outer.xMax && inner.yMax <= outer.yMax && inner.zMax <= outer.zMax;
        }
    }
}
