/*
 * Holds a four-component texture coordinate for one UV channel, compares by channel and exact
 * value, and appends itself to that channel's 4D list when a mesh is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class Uv4Attribute : AVertexAttribute
    {
        private readonly int channel;
        private readonly Vector4 uv;

        public Uv4Attribute(int channel, Vector4 uv)
        {
            this.channel = channel;
            this.uv = uv;
        }

        public Vector4 Value() => uv;
        public int Channel() => channel;
        /// <summary>
        /// The channel is part of equality, so (0, 0, 1, 1) on channel 0 and the same value on
        /// channel 1 are different attributes.
        /// </summary>
        public override bool Equals(AVertexAttribute attribute) => attribute is Uv4Attribute a && EqualityComparer<int>.Default.Equals(Channel(), a.Channel()) && EqualityComparer<Vector4>.Default.Equals(Value(), a.Value());
        public override bool Equals(object obj) => obj is Uv4Attribute a && Equals((AVertexAttribute)a);
        public override int GetHashCode() => System.HashCode.Combine(channel, uv);
        /// <summary>
        /// The channel must index an existing list; MeshWrite provides channels 0 to 7.
        /// </summary>
        public override void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors, List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s) => uv4s[channel].Add(Value());
    }
}
