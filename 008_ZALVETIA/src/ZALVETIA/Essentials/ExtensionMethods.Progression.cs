using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// The items from last to first. The current item may be removed while iterating.
        /// </summary>
        public static IEnumerable<T> ReverseIterate<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (i < list.Count)
                    yield return list[i];
            }
        }

        public static void LogError(this string message, Object context = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
        {
            CSDebug.LogError(message, context, lineNumber, filePath);
        }

        /// <summary>
        /// x, y, z, w of the vector as the quaternion's components.
        /// </summary>
        public static Quaternion ToQuaternion(this Vector4 vector) => new Quaternion(vector.x, vector.y, vector.z, vector.w);

        public static Vector4 ToVector4(this Quaternion quaternion) => new Vector4(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
    }
}
