/*
 * Splits a triangle mesh in one pass by a predicate into matching and non-matching triangle
 * meshes.
 */
using System;
using System.Linq;

namespace TordeRel.Geometry
{
    public class TriangleMeshFilter : ITriangleMeshFilter
    {
        private readonly Predicate<Triangle> predicate;

        public TriangleMeshFilter(Predicate<Triangle> predicate)
        {
            this.predicate = predicate;
        }

        public TriangleMeshFilterResult Filter(ITriangleMesh triangleMesh)
        {
            // A lookup key with no triangles returns an empty sequence, so either side can come
            // out as an empty mesh.
            ILookup<bool, Triangle> lookup = triangleMesh.Triangles().ToLookup(t => predicate(t));
            return new TriangleMeshFilterResult(new TriangleMesh(lookup[true]), new TriangleMesh(lookup[false]));
        }
    }
}
