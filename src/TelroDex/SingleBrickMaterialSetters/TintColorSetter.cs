/*
 * Writes the color held in its public field as the tint of any material it is given.
 */
using TelroDex;
using UnityEngine;

namespace TelroDex.SingleBrickMaterialSetters
{
    public class TintColorSetter : IPropertySetter
    {
        public Color32 color;

        void IPropertySetter.Set(Material material)
        {
            MaterialPropertySetter.SetTintColor(material, color);
        }
    }
}
