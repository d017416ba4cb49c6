/*
 * Caches a GameObject's MeshFilter on first use and assigns meshes to it. The cache is fetched
 * again whenever it compares equal to null, which under Unity's equality also covers a destroyed
 * component.
 */
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public class MeshFilterMeshSetter
    {
        MeshFilter meshFilter;
        readonly GameObject gameObject;
 
        public MeshFilter MeshFilter
        {
            get
            {
                if (meshFilter == null)
                {
                    meshFilter = gameObject.GetComponent<MeshFilter>();
                }
                return meshFilter;
            }
        }
        
        public MeshFilterMeshSetter(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }
        
        public void Set(Mesh mesh)
        {
            // Uses the filter's mesh property rather than sharedMesh.
            MeshFilter.mesh = mesh;
        }
    }
}
