// Stand-in for UnityEngine.Assertions.Assert: calls compile only with UNITY_ASSERTIONS (editor and development builds), as in Unity.
using System.Diagnostics;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        [Conditional("UNITY_ASSERTIONS")]
        public static void IsTrue(bool condition)
        {
            IsTrue(condition, null);
        }

        /// <summary>A failed assertion is logged as an error.</summary>
        [Conditional("UNITY_ASSERTIONS")]
        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
                Debug.LogError("Assertion failed. Value was False\nExpected: True\n" + message);
        }
    }
}
