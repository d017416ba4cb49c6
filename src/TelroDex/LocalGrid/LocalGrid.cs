/*
 * Stores a box of cells in a flat array supplied by the caller, indexed with x varying fastest,
 * then y, then z. A struct enumerator visits every index of that box and can be used directly in
 * foreach. The Grid constructor walks all indices to reset each cell to Cell.Empty, so the buffer
 * must hold at least size.x * size.y * size.z cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex.LocalGrid
{
    public class Grid
    {
        private readonly Cell[] cellBuffer;
        public readonly Vector3Int size;
        public readonly Vector3Int minimumCorner;

        public Grid(Cell[] cellBuffer, Vector3Int size, Vector3Int minimumCorner)
        {
            this.cellBuffer = cellBuffer;
            this.size = size;
            this.minimumCorner = minimumCorner;

            foreach (Vector3Int index in new GridIndexEnumerator(this))
            {
                Set(index, Cell.Empty);
            }
        }

        public Cell Get(Vector3Int index)
        {
            return cellBuffer[GetLinearIndex(index)];
        }

        public void Set(Vector3Int index, Cell cell)
        {
            cellBuffer[GetLinearIndex(index)] = cell;
        }

        /// <summary>
        /// Example: with size (4,3,2), index (1,2,1) gives 1*12 + 2*4 + 1 = 21.
        /// </summary>
        private int GetLinearIndex(Vector3Int index)
        {
            int width = size.x;
            int slice = width * size.y;
            return index.z * slice + index.y * width + index.x;
        }

        /// <summary>
        /// Tests bounds against size only. Get and Set do not call it, so callers must keep indices
        /// in range themselves.
        /// </summary>
        public bool HasIndex(Vector3Int index)
        {
            return index.x >= 0 && index.y >= 0 && index.z >= 0 &&
                   index.x < size.x && index.y < size.y && index.z < size.z;
        }
    }

    public struct GridIndexEnumerator : IEnumerator<Vector3Int>
    {
        private readonly Vector3Int min;
        private readonly Vector3Int max;

        public Vector3Int Current => current;
        private Vector3Int current;

        object System.Collections.IEnumerator.Current => Current;

        /// <summary>
        /// min and max are both inclusive bounds of the visited box.
        /// </summary>
        private GridIndexEnumerator(Vector3Int min, Vector3Int max)
        {
            this.current = min;
            this.min = min;
            this.max = max;
            Reset();
        }

        /// <summary>
        /// Covers zero through size minus one on each axis. For size (2,1,1) it yields (0,0,0) and
        /// then (1,0,0).
        /// </summary>
        public GridIndexEnumerator(Grid localGrid) : this(Vector3Int.zero, localGrid.size - Vector3Int.one)
        {
        }

        public GridIndexEnumerator GetEnumerator()
        {
            return this;
        }

        /// <summary>
        /// Advances like an odometer: x first, then a wrap into y, then into z. It returns false
        /// once z passes max. The first check keeps returning false on any later call after y or z
        /// has overshot.
        /// </summary>
        public bool MoveNext()
        {
            if (current.z > max.z || current.y > max.y)
                return false;

            current.x++;
            if (current.x > max.x)
            {
                current.x = min.x;
                // An empty x range, such as a size.x of 0 giving max.x of -1, yields nothing at
                // all.
                if (current.x > max.x)
                    return false;

                current.y++;
                if (current.y > max.y)
                {
                    current.y = min.y;
                    current.z++;
                    if (current.z > max.z)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts one step before min on x, so the first MoveNext lands exactly on min.
        /// </summary>
        public void Reset()
        {
            current = min;
            --current.x;
        }

        void IDisposable.Dispose()
        {
        }
    }
}
