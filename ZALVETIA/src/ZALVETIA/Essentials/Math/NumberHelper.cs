namespace ZALVETIA.Essentials.Math
{
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    using UnityEngine;

    public static class NumberHelper
    {
        /// <summary>
        /// Checks if the float value lies in the range of the passed float values.
        /// </summary>
        /// <param name="value">The float value that should be checked.</param>
        /// <param name="lower">The lower range of the float value.</param>
        /// <param name="upper">The upper range of the float value.</param>
        /// <returns>Returns true if the value is bigger or equals the lower value and smaller or equals the upper value, else false is returned.</returns>
        public static bool IsInsideRange(this float value, float lower, float upper)
        {
            // NaN fails both comparisons and returns false. When lower > upper the result is
            // always false.
            return lower <= value && value <= upper;
        }

        /// <summary>
        /// Checks if the int value lies in the range of the passed int values.
        /// </summary>
        /// <param name="value">The int value that should be checked.</param>
        /// <param name="lower">The lower range of the int value.</param>
        /// <param name="upper">The upper range of the int value.</param>
        /// <returns>Returns true if the value is bigger or equals the lower value and smaller or equals the upper value, else false is returned.</returns>
        public static bool IsInsideRange(this int value, int lower, int upper)
        {
            return lower <= value && value <= upper;
        }

        public static float Parse(string value, float fallback)
        {
            // Parses with the current culture, so "1.5" can fall back on comma-decimal systems.
            // Null or empty input also returns fallback.
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
            {
                result = fallback;
            }

            return result;
        }

        //sets a float number to ceil ex:23 with Ceil with interval 10 is 30.
        public static float Ceil(this float f, float interval)
        {
            // An interval of zero divides by zero and gives a non-finite result.
            return Mathf.Ceil(f / interval) * interval;
        }

        //sets a float number to floor ex:33 with Floor with interval 10 is 30.
        public static float Floor(this float f, float interval)
        {
            return Mathf.Floor(f / interval) * interval;
        }

        //sets a float number to floor or ceil ex:33 with Round with interval 10 is 30, with 36 ii would be 40.   
        public static float Round(this float f, float interval)
        {
            // Mathf.Round sends halves to the even number, so 25 with interval 10 gives 20.
            return Mathf.Round(f / interval) * interval;
        }

        ///<summary>
        /// Get the boolean result if it is even or odd.
        ///</summary>
        ///<returns> is even is true and is odd is false.</returns>
        ///<param name="i">Any Int32 interger.</param>

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsEven(this int i)
        {
            // -3 % 2 is -1, which is not zero, so negative odd numbers still count as odd.
            return i % 2 == 0;
        }

        ///<summary>
        /// Get the boolean result if it is even or odd.
        ///</summary>
        ///<returns> is odd is true and is even is false.</returns>
        ///<param name="i">Any Int32.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsOdd(this int i)
        {
            return !IsEven(i);
        }

        /// <summary>
        ///     Wraps an index to be positive and fit into the size of the given array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int WrapIndex(int index, int length)
        {
            // C# % keeps the dividend's sign, hence the add-and-mod. Example: -1 with length 5
            // gives -1 + 5 = 4. A length of 0 throws DivideByZeroException.
            return (index % length + length) % length;
        }

        public static double Clamp(double value, double min, double max)
        {
            // max is tested before min; this order only matters when min > max.
            if (value > max)
            {
                return max;
            }

            if (value < min)
            {
                return min;
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ZeroSign(float value)
        {
            // Unlike Mathf.Sign, zero yields 0. NaN fails every test and yields 1.
            if (value < 0)
            {
                return -1f;
            }

            if (value == 0)
            {
                return 0f;
            }

            return 1f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ZeroSign(int value)
        {
            if (value < 0)
            {
                return -1;
            }

            if (value == 0)
            {
                return 0;
            }

            return 1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float SignedFMod(this float n, float m)
        {
            // Maps n into [0, m) for positive m. Example: -1 mod 360 gives 359. An m of 0 gives
            // NaN.
            return (n % m + m) % m;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int SignedIMod(this int n, int m)
        {
            // Same wrap as WrapIndex. An m of 0 throws DivideByZeroException.
            return (n % m + m) % m;
        }

        /// <summary>
        /// Unoptimized function to Lerp between two floats smoothly. Use Mathf.SmoothDamp instead if speed is necessary.
        /// </summary>
        public static float SmoothFloat(float oldValue, float newValue, float deltaTime, float smoothTime)
        {
            // Avoids dividing by zero below; a zero smoothTime snaps straight to newValue.
            if (smoothTime == 0f)
            {
                return newValue;
            }

            float distance = newValue - oldValue;

            // Exponential decay that stays consistent across frame rates. With deltaTime equal to
            // smoothTime, about 63% of the gap closes.
            float portion = 1 - Mathf.Exp(-deltaTime / smoothTime);
            distance *= portion;
            return oldValue + distance;
        }

        public static string ToStringG17(this float f)
        {
            // The invariant culture always writes '.' as the decimal separator.
            return f.ToString("G17", CultureInfo.InvariantCulture);
        }

        public static string ToStringG17(this double d)
        {
            return d.ToString("G17", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns angle in [0; 360[
        /// </summary>
        public static float NormalizeAngle_0_360(float degree)
        {
            // Example: -30 gives -30 + 360 = 330, and 720 gives 0.
            return (degree % 360 + 360) % 360;
        }

        /// <summary>
        /// Returns angle in ]-180; 180]
        /// </summary>
        public static float NormalizeAngle_PlusMinus180(float degree)
        {
            degree = NormalizeAngle_0_360(degree);
            // 180 stays 180, and 190 becomes -170.
            return degree <= 180 ? degree : -(360 - degree);
        }
    }
}
