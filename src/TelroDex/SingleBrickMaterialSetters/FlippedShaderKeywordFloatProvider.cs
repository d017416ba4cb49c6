/*
 * Reports the flip keyword bit when the transform's local x scale is exactly -1. It works as a
 * provider instance, and other providers reuse it through the static Get.
 */
using UnityEngine;

namespace TelroDex.SingleBrickMaterialSetters
{
    public class FlippedShaderKeywordFloatProvider : IShaderKeywordFloatProvider
    {
        private readonly Transform transform;

        public FlippedShaderKeywordFloatProvider(Transform transform)
        {
            this.transform = transform;
        }

        ShaderKeywordFloat IShaderKeywordFloatProvider.Get()
        {
            return Get(transform);
        }

        public static ShaderKeywordFloat Get(Transform transform)
        {
            if (transform.localScale.x == -1f)
            {
                return ShaderKeywordFloat._FLIP_BIT;
            }

            // Any other scale gives no bits, including -2 and -0.999.
            return 0;
        }
    }
}
