/*
 * Value type for a list of vertices whose equality and hash both depend on the vertex order.
 */
namespace TordeRel.Geometry
{
    public readonly struct Triangle : System.IEquatable<Triangle>
    {
        private readonly Vertex[] vertices;

        public Triangle(Vertex[] vertices)
        {
            this.vertices = vertices;
        }

        public Vertex[] Vertices() => vertices;

        /// <summary>
        /// Compares position by position, so a, c, b and c, b, a hold the same corners yet are
        /// unequal; the loop runs over this triangle's own vertex count.
        /// </summary>
        public bool Equals(Triangle other)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                if (!vertices[i].Equals(other.vertices[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            System.HashCode hashCode = new System.HashCode();
            foreach (Vertex vertex in vertices)
            {
                hashCode.Add(vertex);
            }
            return hashCode.ToHashCode();
        }
    }
}
