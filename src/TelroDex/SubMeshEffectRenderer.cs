/*
 * Hides its own MeshRenderer and draws the mesh itself every frame, in edit mode too. Every
 * material is drawn on every sub-mesh, not one material per slot.
 */
using UnityEngine;

namespace TelroDex
{
	[ExecuteAlways]
	public class SubMeshEffectRenderer : MonoBehaviour
	{
		Mesh mesh;
		Material[] materials;
		Transform meshTransform;

		void Awake()
		{
			var meshFilter = GetComponent<MeshFilter>();
			mesh = meshFilter.sharedMesh;
			meshTransform = meshFilter.transform;

			var meshRenderer = GetComponent<MeshRenderer>();
			meshRenderer.enabled = false;
			materials = meshRenderer.sharedMaterials;
		}

		void LateUpdate()
		{
			var matrix = meshTransform.localToWorldMatrix;

			foreach (var material in materials)
			{
				for (int i = 0; i < mesh.subMeshCount; i++)
				{
					// Two materials on a mesh with three sub-meshes give six draw calls per frame.
					Graphics.DrawMesh(mesh, matrix, material, 0, null, i);
				}
			}
		}
	}
}
