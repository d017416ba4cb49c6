// Stands in for Unity.Mathematics' float3 (the only member of that package the code uses).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);

        public bool Equals(float3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        /// <summary>
        /// HashCode.Combine is seeded per process, so hashes differ between runs here, unlike
        /// Unity.Mathematics, where float3 hashes deterministically through math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
    }
}
