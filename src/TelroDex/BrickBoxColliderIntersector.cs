/*
 * Counts the grid tiles shared between a brick's baked box colliders and a list of world-space
 * integer bounds. The count from each collider is added to the total.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public static class BrickBoxColliderIntersector
    {
        public static int GetIntersectingTileCount(Brick brick, List<BoundsInt> worldSpaceBoundsInts)
        {
            var result = 0;
            BoxCollider[] boxColliders = brick.BoxColliders;
            for (int i = 0; i < boxColliders.Length; ++i)
            {
                // Each collider's world bounds are rounded to integers before grid tiles are
                // counted.
                var boundsWS = BoxColliderHelper.GetWorldBounds(boxColliders[i]).RoundToInt();
                result += LegoGrid.GetIntersectingGridTilePositionCount(worldSpaceBoundsInts, boundsWS);
            }
            return result;
        }
    }
}
