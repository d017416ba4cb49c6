/*
 * Holds a three-component texture coordinate for one UV channel, compares by channel and exact
 * value, and appends itself to that channel's 3D list when a mesh is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class Uv3Attribute : AVertexAttribute
    {
        private readonly int channel;
        private readonly Vector3 uv;

        public Uv3Attribute(int channel, Vector3 uv)
        {
            this.channel = channel;
            this.uv = uv;
        }

        public Vector3 Value() => uv;
        public int Channel() => channel;
        /// <summary>
        /// The channel is part of equality, so (1, 0, 0) on channel 2 and the same value on channel
        /// 3 are different attributes.
        /// </summary>
        public override bool Equals(AVertexAttribute attribute) => attribute is Uv3Attribute a && EqualityComparer<int>.Default.Equals(Channel(), a.Channel()) && EqualityComparer<Vector3>.Default.Equals(Value(), a.Value());
        public override bool Equals(object obj) => obj is Uv3Attribute a && Equals((AVertexAttribute)a);
        public override int GetHashCode() => System.HashCode.Combine(channel, uv);
        /// <summary>
        /// The channel must index an existing list; MeshWrite provides channels 0 to 7.
        /// </summary>
        public override void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors, List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s) => uv3s[channel].Add(Value());
    }
}
