/*
 * Reports true only when given a different mesh reference than last time. The first call counts as
 * a change unless that mesh is null.
 */
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public class MeshHistory
    {
        private Mesh previousMesh;

        public bool Update(Mesh mesh)
        {
            if (previousMesh == mesh) return false;

            previousMesh = mesh;

            return true;
        }
    }
}
