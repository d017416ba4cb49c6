using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    /// <summary>
    /// Utility class to get random numbers
    /// </summary>
    public static class RandomGenerator
    {
        /// <summary>
        /// Get a number between 0.0 and 1.0
        /// </summary>
        public static double value
        {
            get
            {
                // Returns a value in [0, 1).
                return random.NextDouble();
            }
        }

        /// <summary>
        /// Get a random number with minimum and maximum values (exclusive)
        /// </summary>
        /// <param name="minV">minimum value</param>
        /// <param name="maxV">maximum value (exclusive)</param>
        public static int Range(int minV, int maxV)
        {
            // Throws ArgumentOutOfRangeException when minV > maxV; equal bounds return minV.
            return random.Next(minV, maxV);
        }

        /// <summary>
        /// Get a random number with minimum and maximum values (exclusive)
        /// </summary>
        /// <param name="minV">minimum value</param>
        /// <param name="maxV">maximum value (exclusive)</param>
        public static double Range(double minV, double maxV)
        {
            // Result lies in [minV, maxV). Example: bounds 2 and 5 with NextDouble 0.5 give 3.5.
            // Reversed bounds do not throw.
            return (random.NextDouble() * (maxV - minV)) + minV;
        }

        /// <summary>
        /// .NET Random number generator
        /// </summary>
        public static readonly System.Random random = new System.Random();
    }
}
