/*
 * Base for one kind of per-vertex data that compares by value and appends itself to the matching
 * buffer list during a mesh write.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Geometry
{
    public abstract class AVertexAttribute : System.IEquatable<AVertexAttribute>
    {
        public abstract void Write(
                List<Vector3> positions,
                List<Vector3> normals,
                List<Vector4> tangents,
                List<Color> colors,
                List<List<Vector2>> uv2s,
                List<List<Vector3>> uv3s,
                List<List<Vector4>> uv4s);
        public abstract bool Equals(AVertexAttribute attribute);
        public abstract override bool Equals(object obj);
        public abstract override int GetHashCode();
        /// <summary>
        /// Forwards to the left operand's Equals, so == and != compare by value rather than by
        /// reference.
        /// </summary>
        public static bool operator ==(AVertexAttribute a, AVertexAttribute b) => a.Equals(b);
        public static bool operator !=(AVertexAttribute a, AVertexAttribute b) => !a.Equals(b);
    }
}
