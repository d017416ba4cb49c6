/*
 * Converts implicitly both ways between UnityEngine's Vector4 and a class protobuf can save as
 * members 1 to 4; it has no == of its own, so two instances compare by reference, not by value.
 */
using UnityEngine;

namespace ProtoBuf.UnityDataTypes
{
    /// <summary>
    /// A saved Vector4, also used for a rotation's quaternion components.
    /// </summary>
    [ProtoContract]
    public class float4
    {
        [ProtoMember(1)]
        public float x;

        [ProtoMember(2)]
        public float y;

        [ProtoMember(3)]
        public float z;

        [ProtoMember(4)]
        public float w;

        public static implicit operator Vector4(float4 value)
        {
            return new Vector4(value.x, value.y, value.z, value.w);
        }

        public static implicit operator float4(Vector4 value)
        {
            return new float4 { x = value.x, y = value.y, z = value.z, w = value.w };
        }
    }
}
