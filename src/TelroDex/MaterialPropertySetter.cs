/*
 * Each setter writes one property straight into the material it is given, using an id looked up
 * once, and keeps no state of its own.
 */
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Writes the brick shader's effect properties into a material.
    /// </summary>
    public static class MaterialPropertySetter
    {
        /// <summary>
        /// The ids are resolved when the class is first used, which spares a string lookup on every
        /// set call.
        /// </summary>
        static readonly int TintColorId = Shader.PropertyToID("_TintColor");
        static readonly int DissolveAmountId = Shader.PropertyToID("_DissolveAmount");
        static readonly int AppearAmountId = Shader.PropertyToID("_AppearAmount");
        static readonly int MaterializeAmountId = Shader.PropertyToID("_MaterializeAmount");

        public static void SetTintColor(Material material, Color color)
        {
            material.SetColor(TintColorId, color);
        }

        public static void SetDissolveAmount(Material material, float amount)
        {
            material.SetFloat(DissolveAmountId, amount);
        }

        public static void SetAppearAmount(Material material, float amount)
        {
            material.SetFloat(AppearAmountId, amount);
        }

        public static void SetMaterializeAmount(Material material, float amount)
        {
            material.SetFloat(MaterializeAmountId, amount);
        }
    }
}
