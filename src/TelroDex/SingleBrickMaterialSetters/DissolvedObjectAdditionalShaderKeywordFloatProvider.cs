/*
 * Builds the shader keyword bits for a dissolving brick: the flip bit from the transform's scale,
 * plus the dissolving bit whenever the dissolve amount is not exactly 0.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.SingleBrickMaterialSetters
{
    public class DissolvedObjectAdditionalShaderKeywordFloatProvider : IShaderKeywordFloatProvider
    {
        private readonly Transform transform;
        private readonly IBinding<float> dissolveAmountBinding;

        public DissolvedObjectAdditionalShaderKeywordFloatProvider(Transform transform,
            IBinding<float> dissolveAmountBinding)
        {
            this.transform = transform;
            this.dissolveAmountBinding = dissolveAmountBinding;
        }

        ShaderKeywordFloat IShaderKeywordFloatProvider.Get()
        {
            // Exact float comparison: a value of 0.001 already turns the dissolving bit on.
            return FlippedShaderKeywordFloatProvider.Get(transform) |
                   (dissolveAmountBinding.Data == 0 ?
                       ShaderKeywordFloat.None : ShaderKeywordFloat._USE_DISSOLVING_BIT);
        }
    }
}
