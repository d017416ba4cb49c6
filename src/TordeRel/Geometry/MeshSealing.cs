/*
 * Finishes a written mesh: Optimize reorders its index and vertex data for rendering, then bounds
 * are recomputed from the final vertex positions.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
    public class MeshSealing
    {
        private readonly Mesh mesh;

        public MeshSealing(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public void Seal()
        {
            mesh.Optimize();
            mesh.RecalculateBounds();
        }
    }
}
