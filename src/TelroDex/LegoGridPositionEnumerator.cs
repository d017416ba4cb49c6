/*
 * A struct enumerator that foreach can use directly through its GetEnumerator, as
 * LegoGrid.GetIntersectingGridTilePositionCount does, so no boxed iterator object is needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Enumerates the centres of the grid cells inside bounds, x fastest, then y, then z.
    /// </summary>
    public struct LegoGridPositionEnumerator : IEnumerator<Vector3Int>
    {
        private readonly Vector3Int first;
        private readonly Vector3Int max;
        private Vector3Int current;
        private bool started;

        public LegoGridPositionEnumerator(BoundsInt bounds)
        {
            // The first centre lies half a cell above the bounds minimum, e.g. min (0,0,0) gives
            // first (10,4,10).
            first = bounds.min + LegoGrid.halfGridSize;
            max = bounds.max;
            current = first;
            started = false;
        }

        public Vector3Int Current => current;

        object IEnumerator.Current => current;

        public LegoGridPositionEnumerator GetEnumerator() => this;

        public bool MoveNext()
        {
            if (!started)
            {
                started = true;
                current = first;
                // Yields nothing when any axis has no centre below max, e.g. bounds at (0,0,0) of
                // size (10,8,20) have max.x 10, and first.x 10 is not below it.
                return current.x < max.x && current.y < max.y && current.z < max.z;
            }

            current.x += LegoGrid.gridSize.x;
            if (current.x < max.x)
                return true;
            // x wraps back to its first value before y steps, and y before z, so the walk ends
            // when z passes max.
            current.x = first.x;
            current.y += LegoGrid.gridSize.y;
            if (current.y < max.y)
                return true;
            current.y = first.y;
            current.z += LegoGrid.gridSize.z;
            return current.z < max.z;
        }

        public void Reset()
        {
            // Only the flag is cleared; the next MoveNext puts current back at first.
            started = false;
        }

        public void Dispose()
        {
        }
    }
}
