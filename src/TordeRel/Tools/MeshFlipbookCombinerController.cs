using UnityEngine;

namespace TordeRel.Tools
{
   public class MeshFlipbookCombinerController : MonoBehaviour
   {
      public string combinedMeshesPath;
      public string combinedMeshName = "CombinedMesh";
      
      /// <summary>
      /// Each entry in meshFilters becomes one sub-mesh, expressed in the parent's local space so
      /// the combined mesh lines up when placed under that parent.
      /// </summary>
      public Mesh CombineMeshes(MeshFilter[] meshFilters, Transform parentObject)
      {
         var combine = new CombineInstance[meshFilters.Length];

         var parent = parentObject.transform;

         for (var i = 0; i < meshFilters.Length; i++)
         {
            var originalMesh = meshFilters[i].GetComponent<MeshFilter>().sharedMesh;

            if (originalMesh == null)
            {
               Debug.LogWarning("Mesh to combine is null", meshFilters[i]);
            }
            else
            {
               combine[i].mesh = CreateMesh(originalMesh, i, meshFilters.Length);
            }

            combine[i].transform = parent.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;
         }

         Mesh tempMesh = new Mesh();
         // Merging into a single sub-mesh with transforms applied; an entry whose mesh was null
         // still carries a transform but no mesh.
         tempMesh.CombineMeshes(combine, true, true);
         return tempMesh;
      }

      private Mesh CreateMesh(Mesh existingMesh, int meshIndex, int meshCount)
      {
         // UDIMS and UVs
         Mesh m = Instantiate(existingMesh);
         
         var uv2 = new Vector2[m.vertexCount];

         for (var j = 0; j < uv2.Length; j++)
         {
            // Gives every vertex of mesh i the same UV x of (i + 1) / (count + 1), e.g. 3 meshes
            // give 0.25, 0.5, 0.75, so a shader can tell the frames apart. Every vertex of the
            // copy is written.
            var coordSectionLength = 1f / (meshCount + 1);
            uv2[j] = new Vector2((meshIndex + 1) * coordSectionLength, 0.5f);
         }
         
         // The section coordinates are written into channel 1, leaving the original UVs of the
         // copy intact.
         m.SetUVs(1, uv2);

         return m;
      }
   }
}
