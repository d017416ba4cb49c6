namespace ZALVETIA.Essentials.Math
{
    /// <summary>
    /// Turns and mirrors of 3-D grids indexed [x, y, z], with y the vertical axis.
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// Reverses the x order in place.
        /// </summary>
        public static void MirrorAlongXAxis<T>(this T[,,] array)
        {
            int sizeX = array.GetLength(0);
            for (int x = 0; x < sizeX / 2; x++)
            {
                for (int y = 0; y < array.GetLength(1); y++)
                {
                    for (int z = 0; z < array.GetLength(2); z++)
                    {
                        T swap = array[x, y, z];
                        array[x, y, z] = array[sizeX - 1 - x, y, z];
                        array[sizeX - 1 - x, y, z] = swap;
                    }
                }
            }
        }

        /// <summary>
        /// A new grid turned by quarterTurns quarter turns clockwise around the vertical axis, as
        /// seen from above (x right, z up): the cell (x, z) moves to (z, sizeX - 1 - x). Negative
        /// counts turn the other way; the x and z sizes swap on odd counts.
        /// </summary>
        public static T[,,] RotateArrayClockwise<T>(this T[,,] array, int quarterTurns)
        {
            quarterTurns = ((quarterTurns % 4) + 4) % 4;
            for (int turn = 0; turn < quarterTurns; turn++)
            {
                int sizeX = array.GetLength(0), sizeY = array.GetLength(1), sizeZ = array.GetLength(2);
                var turned = new T[sizeZ, sizeY, sizeX];
                for (int x = 0; x < sizeX; x++)
                {
                    for (int y = 0; y < sizeY; y++)
                    {
                        for (int z = 0; z < sizeZ; z++)
                        {
                            turned[z, y, sizeX - 1 - x] = array[x, y, z];
                        }
                    }
                }
                array = turned;
            }
            return array;
        }
    }
}
