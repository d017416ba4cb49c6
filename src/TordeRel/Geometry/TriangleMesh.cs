/*
 * Immutable list of triangles that can report transparency, subtract other triangles, and write
 * itself into a Unity mesh through MeshWrite followed by sealing.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TordeRel.Geometry
{
    public class TriangleMesh : ITriangleMesh
    {
        private readonly Triangle[] triangles;

        public TriangleMesh(ITriangleMesh triangleMesh) : this(triangleMesh.Triangles()) { }

        public TriangleMesh(IEnumerable<Triangle> triangles)
        {
            this.triangles = triangles.ToArray();
        }

        public IEnumerable<Triangle> Triangles() => triangles;
        /// <summary>
        /// Alpha is compared exactly with 1, so a single vertex alpha of 0.999 already makes the
        /// mesh transparent.
        /// </summary>
        public bool IsTransparent() => triangles.Any(t => t.Vertices().Any(v => v.Color().a != 1));
        public TriangleMesh Without(TriangleMeshCollection triangleMeshCollection) => Without(triangleMeshCollection.Triangles());
        public TriangleMesh Without(TriangleMesh triangleMesh) => Without(triangleMesh.Triangles());
        /// <summary>
        /// Except compares triangles by their vertex-order equality and also drops repeated
        /// triangles within this mesh.
        /// </summary>
        public TriangleMesh Without(IEnumerable<Triangle> triangles) => new TriangleMesh(this.triangles.Except(triangles).ToArray());
        public bool IsEmpty() => triangles.Length == 0;
        public void Write(Mesh mesh)
        {
            new SealedMeshWrite(new MeshWrite(this.Yield())).Write(mesh);
        }
    }
}
