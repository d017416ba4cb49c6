/*
 * Stores an integer per grid cell as serializable rows of columns, because Unity cannot serialize
 * a 2D array directly. Reads and writes go through a bounds-checked indexer.
 */
using System;
using UnityEngine;

[Serializable]
public struct GridAreaStates
{
    // row/col dimensions
    public Vector2Int dimensions;

    public int Size
    {
        get
        {
            // Size multiplies by the first row's column count, so it holds only for rectangular
            // data. It returns 0 when there are no rows or the first row is empty.
            if (rows.Length == 0 || rows[0].cols.Length == 0) return 0;
            return rows.Length * rows[0].cols.Length;
        }
    }

    /// <summary>
    /// Taken from the dimensions field alone, so it can differ from Size if the rows were sized
    /// differently.
    /// </summary>
    public int DimensionSize => dimensions.x * dimensions.y;
    
    // only need to serialize rows, cols is just a "2D matrix serialization wrapper"
    [Serializable]
    private struct Cols
    {
        public int[] cols;
    }

    [SerializeField] private Cols[] rows;

    // read state range
    public int this[int col, int row]
    {
        get
        {
            if (row < 0 || row >= rows.Length || col < 0 || col >= rows[row].cols.Length) return -1;
            return rows[row].cols[col];
        }

        set
        {
            if (row < 0 || row >= rows.Length || col < 0 || col >= rows[row].cols.Length) return;
            rows[row].cols[col] = value;
        }
    }
}
