/*
 * Builds the shader keyword bits for a dimension-masked brick. It takes the flip bit from the
 * transform's scale and adds the dimension-mask bit whenever the materialize amount is not exactly
 * 1.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.SingleBrickMaterialSetters
{
    public class DimensionMaskedObjectAdditionalShaderKeywordFloatProvider : IShaderKeywordFloatProvider
    {
        private readonly Transform transform;
        private readonly IBinding<float> materializeAmountBinding;

        public DimensionMaskedObjectAdditionalShaderKeywordFloatProvider(Transform transform,
            IBinding<float> materializeAmountBinding)
        {
            this.transform = transform;
            this.materializeAmountBinding = materializeAmountBinding;
        }

        ShaderKeywordFloat IShaderKeywordFloatProvider.Get()
        {
            // Exact float comparison: a fully materialized value of 1 adds no bit, while 0.999 or
            // 0 sets _USE_DIMENSION_MASK_BIT.
            return FlippedShaderKeywordFloatProvider.Get(transform) |
                   (materializeAmountBinding.Data == 1 ?
                       ShaderKeywordFloat.None : ShaderKeywordFloat._USE_DIMENSION_MASK_BIT);
        }
    }
}
