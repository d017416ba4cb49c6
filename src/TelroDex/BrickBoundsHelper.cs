/*
 * Computes integer grid bounds for bricks placed in construction-spot space, for one brick or as
 * the union over a collection.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    public static class BrickBoundsHelper
    {
        /// <summary>
        /// The local center is rounded, rotated and offset by the position, and the size is rotated
        /// on its own. Min is then center minus half the size using integer division: a local size
        /// of (2,2,4) gives a local center of (1,1,2) and a half size of (1,1,2).
        /// </summary>
        public static BoundsInt Transform(BoundsInt localBrickBounds, Vector3Int position, int rotation)
        {
            // transform the bounds "by hand" since applying the rotation or scaling to the transform changes the bounds size in ways we don't want
            var center = position + LegoGrid.RotateDirection(Vector3Int.RoundToInt(localBrickBounds.center), rotation);
            var size = LegoGrid.RotateSize(localBrickBounds.size, rotation);
            return new BoundsInt(center - size / 2, size);
        }

        public static BoundsInt GetBounds(this IEnumerable<Brick> bricks)
        {
            // Null and empty input both return default, a zero-size bounds at the origin.
            if (bricks is null)
                return default;
            
            var enumerator = bricks.GetEnumerator();

            if (!enumerator.MoveNext())
                return default;
            
            var brick = enumerator.Current;
            // The first brick seeds the union, so the result never stretches to include the origin
            // from a default starting value.
            var bounds = Transform(brick.BrickConfiguration.LocalBounds, brick.ConstructionSpotSpacePosition, brick.ConstructionSpotSpaceRotation);

            while (enumerator.MoveNext())
            {
                brick = enumerator.Current;
                var transformedBounds = Transform(brick.BrickConfiguration.LocalBounds, brick.ConstructionSpotSpacePosition, brick.ConstructionSpotSpaceRotation);
                bounds = bounds.Encapsulate(transformedBounds);
            }

            return bounds;
        }
        
        public static BoundsInt GetBounds(this IList<Brick> bricks)
        {
            // The cast routes the call to the IEnumerable overload; without it, this call would
            // bind to itself and recurse.
            return GetBounds((IEnumerable<Brick>)bricks);
        }
    }
}
