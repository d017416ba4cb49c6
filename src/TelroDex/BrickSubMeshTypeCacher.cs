/*
 * Answers sub-mesh type and material queries from two lookup tables built lazily from a container
 * asset on the first query: colour id to sub-mesh type, and material instance id to sub-mesh type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
	public class BrickSubMeshTypeCacher : UnityEngine.MonoBehaviour, SingleBrickMeshAndColorSetters.ISubMeshTypeProvider
	{
		[SerializeField] BrickSubMeshTypeContainer brickSubMeshTypeContainer;
		Dictionary<int, BrickSubMeshType> colorIdToSubMeshType;
		Dictionary<int, BrickSubMeshType> variantMaterialToSubMeshType;

		public bool TryGetSubMeshType(Material variantMaterial, out BrickSubMeshType brickSubMeshType)
		{
			if (variantMaterialToSubMeshType == null)
			{
				CreateCaches();
			}

			// Keys are instance ids, so only the exact Material object that was mapped is found,
			// not a copy of it.
			return variantMaterialToSubMeshType.TryGetValue(variantMaterial.GetInstanceID(), out brickSubMeshType);
		}

		public bool TryGetMaterial(int legoColorId, ShaderKeywordFloat shaderKeywordFloat, out UnityEngine.Material material)
		{
			material = null;

			if (colorIdToSubMeshType == null)
			{
				CreateCaches();
			}

			if (!colorIdToSubMeshType.TryGetValue(legoColorId, out var brickSubMeshType))
			{
				return false;
			}

			// A known colour can still fail here if its sub-mesh type has no variant for the
			// keyword float; material then stays null.
			if (!brickSubMeshType.TryGetVariant(shaderKeywordFloat, ref material))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Both tables are built in the same call, so checking either one for null is enough to
		/// know whether they exist.
		/// </summary>
		void CreateCaches()
		{
			colorIdToSubMeshType = new Dictionary<int, BrickSubMeshType>();
			variantMaterialToSubMeshType = new Dictionary<int, BrickSubMeshType>();
			brickSubMeshTypeContainer.GetMappings(colorIdToSubMeshType, variantMaterialToSubMeshType);
		}
	}
}
