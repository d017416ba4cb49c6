/*
 * Holds one four-component vertex tangent that compares by exact components and adds itself to the
 * tangent list when a mesh is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class TangentAttribute : AVertexAttribute
    {
        private readonly Vector4 tangent;

        public TangentAttribute(Vector4 tangent)
        {
            this.tangent = tangent;
        }

        public Vector4 Value() => tangent;
        /// <summary>
        /// All four components are compared exactly, including w, so tangents that differ only in w
        /// are unequal.
        /// </summary>
        public override bool Equals(AVertexAttribute attribute) => attribute is TangentAttribute a && EqualityComparer<Vector4>.Default.Equals(Value(), a.Value());
        public override bool Equals(object obj) => obj is TangentAttribute a && Equals((AVertexAttribute)a);
        public override int GetHashCode() => tangent.GetHashCode();
        public override void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors, List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s) => tangents.Add(Value());
    }
}
