using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Draws every sub-mesh of a mesh with every material, material by material in array order, at
    /// the transform's pose of the moment Render is called. Render must be called every frame.
    /// </summary>
    public class MultipleSubMeshRenderer
    {
        private readonly Mesh mesh;
        private readonly Transform transform;
        private readonly int layer;
        private readonly Material[] materials;

        /// <summary>
        /// Graphics.DrawMesh takes no rendering layer mask, so the drawn meshes are on every
        /// rendering layer whatever renderingLayerMask holds.
        /// </summary>
        public MultipleSubMeshRenderer(Mesh mesh, Transform transform, int layer, uint renderingLayerMask, Material[] materials)
        {
            this.mesh = mesh;
            this.transform = transform;
            this.layer = layer;
            this.materials = materials;
        }

        public void Render()
        {
            Matrix4x4 localToWorld = transform.localToWorldMatrix;
            foreach (Material material in materials)
            {
                for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
                    Graphics.DrawMesh(mesh, localToWorld, material, layer, null, subMeshIndex);
            }
        }
    }
}
