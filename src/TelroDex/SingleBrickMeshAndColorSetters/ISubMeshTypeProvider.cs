/*
 * Maps variant materials to sub-mesh types, and colour ids with keyword floats to materials. Both
 * return false when there is no match.
 */
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public interface ISubMeshTypeProvider
    {
        bool TryGetSubMeshType(Material variantMaterial, out BrickSubMeshType brickSubMeshType);

        bool TryGetMaterial(int legoColorId, ShaderKeywordFloat shaderKeywordFloat, out Material material);
    }
}
