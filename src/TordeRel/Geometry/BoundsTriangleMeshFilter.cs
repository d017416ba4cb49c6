/*
 * Splits a triangle mesh by a box: a triangle lands in the match set when at least one of its
 * vertex positions lies inside the bounds, and otherwise in the remainder.
 */
using System.Linq;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class BoundsTriangleMeshFilter : ITriangleMeshFilter
    {
        private readonly Bounds bounds;

        public BoundsTriangleMeshFilter(Bounds bounds)
        {
            this.bounds = bounds;
        }

        public TriangleMeshFilterResult Filter(ITriangleMesh triangleMesh) =>
            new TriangleMeshFilter(
                t => t.Vertices().Any(v => bounds.Contains(v.Position()))
            ).Filter(triangleMesh);
    }
}
