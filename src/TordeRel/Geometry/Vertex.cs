/*
 * Holds an immutable, ordered set of vertex attributes. Typed getters return the first attribute
 * of a given kind. Equality and hashing compare the attributes element by element in order. Write
 * lets each attribute append itself to the matching per-channel mesh lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace TordeRel.Geometry
{
    public readonly struct Vertex : IEquatable<Vertex>
    {
        private readonly AVertexAttribute[] attributes;
        /// <summary>
        /// The sequence is copied into an array, so later changes to the source don't alter this
        /// vertex.
        /// </summary>
        public Vertex(IEnumerable<AVertexAttribute> attributes) : this() => this.attributes = attributes.ToArray();
        /// <summary>
        /// These getters throw if the vertex has no attribute of the requested type.
        /// </summary>
        public Vector3 Position() => attributes.OfType<PositionAttribute>().First().Value();
        public Vector3 Normal() => attributes.OfType<NormalAttribute>().First().Value();
        public Vector4 Tangent() => attributes.OfType<TangentAttribute>().First().Value();
        public Color Color() => attributes.OfType<ColorAttribute>().First().Value();
        /// <summary>
        /// Matches on channel as well as type, so several UV attributes can coexist.
        /// </summary>
        public Vector2 Uv2(int channel) => attributes.OfType<Uv2Attribute>().First(uv => uv.Channel() == channel).Value();
        public bool Equals(Vertex other)
        {
            if (attributes.Length != other.attributes.Length)
                return false;
            // Comparison is positional: the same attributes in a different order make the vertices
            // unequal.
            for (int i = 0; i < attributes.Length; i++)
            {
                if (!attributes[i].Equals(other.attributes[i]))
                    return false;
            }
            return true;
        }
        public override bool Equals(object obj) { return obj is Vertex other && EqualityComparer<Vertex>.Default.Equals(this, other); }
        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var attr in attributes)
                hash.Add(attr);
            return hash.ToHashCode();
        }
        public static bool operator ==(Vertex a, Vertex b) { return a.Equals(b); }
        public static bool operator !=(Vertex a, Vertex b) { return !a.Equals(b); }
        public void Write(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Color> colors,
            List<List<Vector2>> uv2s, List<List<Vector3>> uv3s, List<List<Vector4>> uv4s)
        {
            // Each attribute chooses which list it appends to.
            foreach (var attr in attributes)
                attr.Write(positions, normals, tangents, colors, uv2s, uv3s, uv4s);
        }
    }
}
