/*
 * Componentwise division between integer and float vectors, plus small helpers that replace y or
 * drop it to get the x-z plane.
 */
using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class Vector3IntHelper
    {
        /// <summary>
        /// Componentwise integer division, truncating towards zero.
        /// </summary>
        public static Vector3Int Divide(Vector3Int a, Vector3Int b)
        {
            // Integer division throws DivideByZeroException on any zero component. For example,
            // (-7, 7, 0) / (2, 2, 1) gives (-3, 3, 0).
            return new Vector3Int(a.x / b.x, a.y / b.y, a.z / b.z);
        }

        public static Vector3 Divide(Vector3Int a, Vector3 b)
        {
            // Float division does not throw: a zero divisor gives infinity or NaN in that
            // component.
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }

        public static Vector3 Divide(this Vector3 a, Vector3Int b)
        {
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }

        public static Vector3Int WithY(this Vector3Int v, int y)
        {
            return new Vector3Int(v.x, y, v.z);
        }

        public static Vector2 XZ(this Vector3Int v)
        {
            return new Vector2(v.x, v.z);
        }
    }
}
