/*
 * Holds one vertex normal that compares by exact components and adds itself to the normal list
 * when a mesh is written.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class NormalAttribute : AVertexAttribute
    {
        private readonly Vector3 normal;

        public NormalAttribute(Vector3 normal)
        {
            this.normal = normal;
        }

        public Vector3 Value() => normal;
        /// <summary>
        /// Equal only to another NormalAttribute with the identical vector; Vector3.Equals compares
        /// components exactly, unlike the tolerant == operator.
        /// </summary>
        public override bool Equals(AVertexAttribute attribute) => attribute is NormalAttribute a && EqualityComparer<Vector3>.Default.Equals(Value(), a.Value());
        public override bool Equals(object obj) => obj is NormalAttribute a && Equals((AVertexAttribute)a);
        public override int GetHashCode() => normal.GetHashCode();
        public override void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors, List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s) => normals.Add(Value());
    }
}
