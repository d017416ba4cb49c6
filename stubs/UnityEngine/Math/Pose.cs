// Stands in for Unity's UnityEngine.Pose (position and rotation).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Pose, this stub has no GetTransformedBy overloads.
    /// </summary>
    [Serializable]
    public struct Pose : IEquatable<Pose>, IFormattable
    {
        public Vector3 position;
        public Quaternion rotation;

        public Pose(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public static Pose identity => new Pose(Vector3.zero, Quaternion.identity);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public static bool operator ==(Pose a, Pose b) => a.position == b.position && a.rotation == b.rotation;
        public static bool operator !=(Pose a, Pose b) => !(a == b);

        public override bool Equals(object obj) => obj is Pose p && Equals(p);
        public bool Equals(Pose other) => position == other.position && rotation == other.rotation;
        public override int GetHashCode() => position.GetHashCode() ^ (rotation.GetHashCode() << 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format("({0}, {1})", position.ToString(format, formatProvider), rotation.ToString(format, formatProvider));
        }
    }
}
