/*
 * Caches a GameObject's MeshRenderer on first use and assigns material arrays to it. The lookup
 * repeats whenever the cached reference compares equal to null, including after the component has
 * been destroyed.
 */
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public class MeshRendererMaterialSetter
    {
        MeshRenderer meshRenderer;
        readonly GameObject gameObject;

        MeshRenderer MeshRenderer
        {
            get
            {
                if (meshRenderer == null)
                {
                    meshRenderer = gameObject.GetComponent<MeshRenderer>();
                }
                return meshRenderer;
            }
        }

        public MeshRendererMaterialSetter(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public void Set(Material[] materials)
        {
            // The array order maps to submesh indices of the renderer's mesh, so element i shades
            // submesh i.
            MeshRenderer.materials = materials;
        }
    }
}
