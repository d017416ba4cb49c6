using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// The material variants of one LEGO colour, one per combination of shader keyword bits.
    /// </summary>
    [Serializable]
    public class BrickSubMeshType
    {
        [Serializable]
        public class Variant
        {
            public ShaderKeywordFloat shaderKeywordFloat;
            public Material material;
        }

        public int legoColorId;
        public List<Variant> variants = new List<Variant>();

        /// <summary>
        /// Leaves material unchanged and returns false when there is no variant for the bits.
        /// </summary>
        public bool TryGetVariant(ShaderKeywordFloat shaderKeywordFloat, ref Material material)
        {
            foreach (var variant in variants)
            {
                if (variant.shaderKeywordFloat == shaderKeywordFloat && variant.material != null)
                {
                    material = variant.material;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The keyword bits of one of this type's variant materials; None for a foreign material.
        /// </summary>
        public ShaderKeywordFloat GetShaderKeywordFloat(Material variantMaterial)
        {
            foreach (var variant in variants)
            {
                if (variant.material == variantMaterial)
                    return variant.shaderKeywordFloat;
            }
            return ShaderKeywordFloat.None;
        }
    }
}
