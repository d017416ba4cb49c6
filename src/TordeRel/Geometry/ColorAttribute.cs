/*
 * Holds one vertex color that compares by exact components and adds itself to the color list when
 * a mesh is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class ColorAttribute : AVertexAttribute
    {
        private readonly Color color;

        public ColorAttribute(Color color)
        {
            this.color = color;
        }

        public Color Value() => color;
        /// <summary>
        /// Equal only to another ColorAttribute with the same color, so colors that differ in any
        /// channel by the smallest amount count as different.
        /// </summary>
        public override bool Equals(AVertexAttribute attribute) => attribute is ColorAttribute a && EqualityComparer<Color>.Default.Equals(Value(), a.Value());
        public override bool Equals(object obj) => obj is ColorAttribute a && Equals((AVertexAttribute)a);
        public override int GetHashCode() => color.GetHashCode();
        /// <summary>
        /// Only the color list grows; the other buffers are passed along untouched.
        /// </summary>
        public override void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors, List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s) => colors.Add(Value());
    }
}
