/*
 * Holds one vertex position that compares by exact components and adds itself to the position list
 * when a mesh is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class PositionAttribute : AVertexAttribute
    {
        private readonly Vector3 position;

        public PositionAttribute(Vector3 position)
        {
            this.position = position;
        }

        public Vector3 Value() => position;
        /// <summary>
        /// Exact equality means two positions that differ only by rounding count as different
        /// attributes.
        /// </summary>
        public override bool Equals(AVertexAttribute attribute) => attribute is PositionAttribute a && EqualityComparer<Vector3>.Default.Equals(Value(), a.Value());
        public override bool Equals(object obj) => obj is PositionAttribute a && Equals((AVertexAttribute)a);
        public override int GetHashCode() => position.GetHashCode();
        public override void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors, List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s) => positions.Add(Value());
    }
}
