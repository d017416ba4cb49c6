/*
 * Converts implicitly both ways between UnityEngine's Vector3 and a class protobuf can save, with
 * x, y and z as members 1 to 3; each conversion to float3 creates a new instance.
 */
using UnityEngine;

namespace ProtoBuf.UnityDataTypes
{
    /// <summary>
    /// A saved Vector3. Compared by value, so bricks read back from a save equal the ones written.
    /// </summary>
    [ProtoContract]
    public class float3
    {
        [ProtoMember(1)]
        public float x;

        [ProtoMember(2)]
        public float y;

        [ProtoMember(3)]
        public float z;

        public static implicit operator Vector3(float3 value)
        {
            return new Vector3(value.x, value.y, value.z);
        }

        public static implicit operator float3(Vector3 value)
        {
            return new float3 { x = value.x, y = value.y, z = value.z };
        }

        /// <summary>
        /// Two nulls are equal and a null never equals an instance; components are compared
        /// exactly, so a NaN component never equals itself.
        /// </summary>
        public static bool operator ==(float3 a, float3 b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(float3 a, float3 b)
        {
            return !(a == b);
        }
    }
}
