/*
 * Adapts a float binding to a property setter: each Set reads the binding's current value and
 * passes it, with the material, to the supplied callback.
 */
using System;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.SingleBrickMaterialSetters
{
    public class FloatBindingPropertySetter : IPropertySetter
    {
        private readonly IBinding<float> binding;
        private readonly Action<Material, float> setCallback;

        public FloatBindingPropertySetter(IBinding<float> binding, Action<Material, float> setCallback)
        {
            this.binding = binding;
            this.setCallback = setCallback;
        }

        void IPropertySetter.Set(Material material)
        {
            setCallback(material, binding.Data);
        }
    }
}
