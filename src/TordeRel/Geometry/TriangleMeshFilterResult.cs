/*
 * Holds the two halves of a filter pass: the triangles that met the predicate and those that did
 * not.
 */
namespace TordeRel.Geometry
{
    public class TriangleMeshFilterResult
    {
        private readonly TriangleMesh match;
        private readonly TriangleMesh remainder;

        public TriangleMeshFilterResult(TriangleMesh match, TriangleMesh remainder)
        {
            this.match = match;
            this.remainder = remainder;
        }

        public TriangleMesh Match() => match;
        public TriangleMesh Remainder() => remainder;
    }
}
