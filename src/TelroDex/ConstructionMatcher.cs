/*
 * Counts or collects the bricks of one set that also appear in a mask set. Two bricks match when
 * they share a brick id, share a color unless they are composite, and one sits at the other's
 * position and rotation after turning it about its center by a multiple of its rotational symmetry
 * step. Intersect groups candidates by the comparer's hash, which only combines id and color, and
 * then Equals does the geometric check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
   
    public static class ConstructionMatcher
    { 
        /// <summary>
        /// Shared comparer instance used by both methods; it holds no state.
        /// </summary>
        public static RotationalSymmetryEqualityComparer rotationalSymmetryEqualityComparer = new RotationalSymmetryEqualityComparer();

        public static int GetIntersectingBricksCount(IEnumerable<IBrick> bricks, IEnumerable<IBrick> maskBricks)
        {
            // Intersect yields distinct elements, so bricks in the first set that compare equal to
            // each other count once.
            return bricks.Intersect(maskBricks, rotationalSymmetryEqualityComparer).Count();
        }

        public static void GetIntersectingBricks(IEnumerable<IBrick> bricks, IEnumerable<IBrick> maskBricks, List<IBrick> intersectingBricks)
        {
            // Appends to the caller's list without clearing it first.
            intersectingBricks.AddRange(bricks.Intersect(maskBricks, rotationalSymmetryEqualityComparer));
        }
    }

    /// <summary>
    /// This comparer will identify similar serialized bricks as spinning them around their pivot while checking rotational symmetry
    /// </summary>
    public class RotationalSymmetryEqualityComparer : IEqualityComparer<IBrick>
    {
        public bool Equals(IBrick a, IBrick b)
        {
            // Composite bricks ignore color and match on id and placement only.
            if (a.IsCompositeBrick != b.IsCompositeBrick) return false;
            if (a.IsCompositeBrick)
                return a.LegoBrickId == b.LegoBrickId && CheckRotationalSymmetry(a, b);
            return a.LegoBrickId == b.LegoBrickId && a.LegoColorId == b.LegoColorId && CheckRotationalSymmetry(a, b);
        }

        /// <summary>
        /// Position and rotation are left out of the hash because placements that Equals accepts as
        /// symmetric differ in them.
        /// </summary>
        int IEqualityComparer<IBrick>.GetHashCode(IBrick serializedBrick)
        {
            // we only need to check the parameters LegoBrickId and LegoColorId for the hash
            int hash = -949915018;
            hash = (hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(serializedBrick.LegoBrickId);
            if (!serializedBrick.IsCompositeBrick)
                hash = (hash * -1521134295) + EqualityComparer<int>.Default.GetHashCode(serializedBrick.LegoColorId);
            return hash;
        }

        /// <summary>
        /// Only b's configuration is looked up; Equals has already required equal ids, so it
        /// describes a as well.
        /// </summary>
        private static bool CheckRotationalSymmetry(IBrick a, IBrick b)
        {
            // the serialized position and rotation values are not referring to the pivots
            Vector3Int aPos = Vector3Int.RoundToInt(a.ConstructionSpotSpacePosition);
            int aRot = a.ConstructionSpotSpaceRotation;
            Vector3Int bPos = Vector3Int.RoundToInt(b.ConstructionSpotSpacePosition);
            int bRot = b.ConstructionSpotSpaceRotation;

            BrickConfiguration bConfiguration = BrickConfigurationsHandler.GetConfigurationByLegoBrickId(b.LegoBrickId);

            Vector3Int bCenterPivot = bConfiguration.CenterPivot;
            Vector3Int bRight = LegoGrid.RotateDirection(new Vector3Int(1, 0, 0), bRot);
            Vector3Int bForward = LegoGrid.RotateDirection(new Vector3Int(0, 0, 1), bRot);
            // The center is the pivot plus the CenterPivot offset along the rotated right and
            // forward axes. Example, where the axes stay (1,0,0) and (0,0,1): position (0,0,0)
            // with CenterPivot (1,0,2) gives center (1,0,2) and bCenterToPivot (-1,0,-2).
            Vector3Int bCenterWorldPos = bPos + bRight * bCenterPivot.x + bForward * bCenterPivot.z;
            Vector3Int bCenterToPivot = bPos - bCenterWorldPos;

            int symmetry = (int)bConfiguration.RotationalSymmetry;
            // 360 / rotationalSymmetry number of degrees the brick can be rotated without looking different (except colors)
            int degreesPerRepetition = 360 / symmetry;
            for (int repetition = 0; repetition < symmetry; repetition++)
            {
                int rot = repetition * degreesPerRepetition;
                // With symmetry 2 the step is 180 degrees, so the loop also tests the pivot turned
                // half a turn about the center, paired with rotation bRot + 180.
                Vector3Int rotatedWorldPos = bCenterWorldPos + LegoGrid.RotateDirection(bCenterToPivot, rot);
                // Wrapped so that, for example, 270 + 180 compares as 90.
                int totalRot = (bRot + rot) % 360;
                if (rotatedWorldPos == aPos && totalRot == aRot)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
