/*
 * Stores a rows-by-cols grid in one flat List in row-major order, and Get and Set map coordinates
 * through GetIndex. Resize rebuilds the list, keeping the overlapping top-left block and filling
 * new cells with default. It can also report dropped non-null elements into a caller's list. Clear
 * resets the cells.
 */
using System.Collections.Generic;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Just in case we need a temporary 2D array.
    /// This is just a way to store 2D arrays with distinct references, by storing the component List.
    /// </summary>
    public class List2D<T>
    {
        public int rows { get; private set; }
        public int cols { get; private set; }
        public List<T> data { get; private set; }

        /// <summary>
        /// Leaves rows and cols at zero with an empty list, so Get and Set throw until Resize gives
        /// the grid a size.
        /// </summary>
        public List2D()
        {
            data = new List<T>(4);
        }

        public List2D(int rows, int cols)
        {
            Create(rows, cols);
        }
        
        protected void Create(int rows, int cols)
        {
            this.rows = rows;
            this.cols = cols;
            var capacity = rows * cols;
            // Filled with default so that Count equals rows*cols and Set can assign by index.
            data = new List<T>(capacity);

            for (var i = 0; i < capacity; i++)
            {
                data.Add(default);
            }
        }

        public T Get(int row, int col)
        {
            return data[GetIndex(row, col)];
        }

        public void Set(int row, int col, T value)
        {
            data[GetIndex(row, col)] = value;
        }

        /// <summary>
        /// Axes are not bounds-checked separately: with cols 3, (1,2) maps to 5, and (0,3) maps to
        /// 3, which is also cell (1,0).
        /// </summary>
        private int GetIndex(int row, int col)
        {
            return row * cols + col;
        }

        public void Resize(int rows, int cols, List<T> residue = null)
        {
            var delta = rows * cols - this.rows * this.cols;
            
            if (residue != null)
            {
                residue.Clear();

                if (delta > 0)
                {
                    residue.Capacity = delta;
                }
            }

            // An unchanged size returns after residue has been cleared, leaving data untouched.
            if (rows == this.rows && cols == this.cols)
            {
                return;
            }

            var keptRows = rows < this.rows ? rows : this.rows;
            var keptCols = cols < this.cols ? cols : this.cols;
            
            // Dropped elements are gathered without duplicates: first every old row of each
            // removed column, then removed rows only within kept columns. For example, going from
            // 3x3 to 2x4 adds only row 2, columns 0 to 2.
            if (residue != null)
            {
                for (var col = cols; col < this.cols; col++)
                {
                    for (var row = 0; row < this.rows; row++)
                    {
                        var index = GetIndex(row, col);
                        var element = data[index];
                        
                        if (element != null)
                        {
                            residue.Add(element);
                        }
                    }
                }

                for (var row = rows; row < this.rows; row++)
                {
                    for (var col = 0; col < keptCols; col++)
                    {
                        var index = GetIndex(row, col);
                        var element = data[index];

                        if (element != null)
                        {
                            residue.Add(element);
                        }
                    }
                }
            }

            var newData = new List<T>(rows * cols);
            
            for (var row = 0; row < rows; row++)
            {
                for (var col = 0; col < cols; col++)
                {
                    // GetIndex still uses the old cols here, because the fields are updated only
                    // after the copy; assigning them earlier would read the wrong cells.
                    if (row < keptRows && col < keptCols)
                    {
                        var index = GetIndex(row, col);
                        newData.Add(data[index]);
                    }
                    else
                    {
                        newData.Add(default);
                    }
                }
            }

            data = newData;
            this.rows = rows;
            this.cols = cols;
        }

        public void Clear()
        {
            var capacity = rows * cols;
            // Replaces the list with rows*cols default values instead of writing into the old
            // list.
            data = new List<T>(new T[capacity]);
        }

        public void Clear(T val)
        {
            // Overwrites each existing element in place, so the size stays the same.
            if (data == null)
            {
                return;
            }
            
            for (var i = 0; i < data.Count; i++)
            {
                data[i] = val;
            }
        }
    }
}
