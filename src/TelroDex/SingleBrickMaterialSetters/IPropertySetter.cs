/*
 * Applies one setting to a material that the caller passes in.
 */
using UnityEngine;

namespace TelroDex.SingleBrickMaterialSetters
{
    public interface IPropertySetter
    {
        void Set(Material material);
    }
}
