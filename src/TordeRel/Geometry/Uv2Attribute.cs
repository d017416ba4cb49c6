/*
 * Holds a two-component texture coordinate for one UV channel, compares by channel and exact
 * value, and appends itself to that channel's 2D list when a mesh is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class Uv2Attribute : AVertexAttribute
    {
        private readonly int channel;
        private readonly Vector2 uv;

        public Uv2Attribute(int channel, Vector2 uv)
        {
            this.channel = channel;
            this.uv = uv;
        }

        public Vector2 Value() => uv;
        public int Channel() => channel;
        /// <summary>
        /// The channel is part of equality, so (0.5, 0.5) on channel 0 and the same value on
        /// channel 1 are different attributes.
        /// </summary>
        public override bool Equals(AVertexAttribute attribute) => attribute is Uv2Attribute a && EqualityComparer<int>.Default.Equals(Channel(), a.Channel()) && EqualityComparer<Vector2>.Default.Equals(Value(), a.Value());
        public override bool Equals(object obj) => obj is Uv2Attribute a && Equals((AVertexAttribute)a);
        public override int GetHashCode() => System.HashCode.Combine(channel, uv);
        /// <summary>
        /// The channel must index an existing list; MeshWrite provides channels 0 to 7.
        /// </summary>
        public override void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors, List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s) => uv2s[channel].Add(Value());
    }
}
