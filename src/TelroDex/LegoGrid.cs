using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// The LEGO grid in LDraw units: one cell is a stud wide (20) and a plate high (8). Cells start
    /// at multiples of the grid size, so cell centres and stud points lie half a cell off; positions
    /// are aligned to the half-cell lattice, which holds both brick centres and stud points.
    /// </summary>
    public static class LegoGrid
    {
        public static readonly Vector3Int gridSize = new Vector3Int(20, 8, 20);
        public static readonly Vector3Int halfGridSize = new Vector3Int(10, 4, 10);
        public static readonly Vector3Int quarterGridSize = new Vector3Int(5, 2, 5);
        /// <summary>
        /// From a stud centre to the edge of its cell, in XZ.
        /// </summary>
        public static readonly Vector2Int gridOffset = new Vector2Int(10, 10);

        public static Vector3Int AlignWithGrid(this Vector3 position)
        {
            return new Vector3Int(
                Mathf.RoundToInt(position.x / halfGridSize.x) * halfGridSize.x,
                Mathf.RoundToInt(position.y / halfGridSize.y) * halfGridSize.y,
                Mathf.RoundToInt(position.z / halfGridSize.z) * halfGridSize.z);
        }

        public static Vector3Int AlignWithGrid(this Vector3Int position)
        {
            return AlignWithGrid((Vector3)position);
        }

        /// <summary>
        /// The minimum corner of the cell holding the position.
        /// </summary>
        public static Vector3Int FloorToGrid(Vector3 position)
        {
            return new Vector3Int(
                Mathf.FloorToInt(position.x / gridSize.x) * gridSize.x,
                Mathf.FloorToInt(position.y / gridSize.y) * gridSize.y,
                Mathf.FloorToInt(position.z / gridSize.z) * gridSize.z);
        }

        /// <summary>
        /// Snaps a yaw to the nearest quarter turn, in 0..270.
        /// </summary>
        public static int AlignRotation(float yaw)
        {
            int quarterTurns = Mathf.RoundToInt(yaw / 90f) % 4;
            if (quarterTurns < 0)
                quarterTurns += 4;
            return quarterTurns * 90;
        }

        public static int AlignRotation(Quaternion rotation)
        {
            return AlignRotation(rotation.eulerAngles.y);
        }

        /// <summary>
        /// Turns a direction about the up axis the way a transform with that yaw does.
        /// </summary>
        public static Vector3Int RotateDirection(Vector3Int direction, int rotation)
        {
            switch (AlignRotation(rotation))
            {
                case 90: return new Vector3Int(direction.z, direction.y, -direction.x);
                case 180: return new Vector3Int(-direction.x, direction.y, -direction.z);
                case 270: return new Vector3Int(-direction.z, direction.y, direction.x);
                default: return direction;
            }
        }

        public static Vector3Int RotateSize(Vector3Int size, int rotation)
        {
            var rotated = RotateDirection(size, rotation);
            return new Vector3Int(Mathf.Abs(rotated.x), Mathf.Abs(rotated.y), Mathf.Abs(rotated.z));
        }

        public static int ManhattanLength(Vector3Int v)
        {
            return Mathf.Abs(v.x) + Mathf.Abs(v.y) + Mathf.Abs(v.z);
        }

        /// <summary>
        /// Counts the cells of bounds whose centres lie in the volumes, once per volume.
        /// </summary>
        public static int GetIntersectingGridTilePositionCount(List<BoundsInt> volumes, BoundsInt bounds)
        {
            int count = 0;
            foreach (var position in new LegoGridPositionEnumerator(bounds))
            {
                for (int i = 0; i < volumes.Count; i++)
                {
                    if (volumes[i].Contains(position))
                        count++;
                }
            }
            return count;
        }
    }
}
