/*
 * Outside play mode, fills an empty float binding by looking it up by name on the component. It
 * returns false only when that lookup finds nothing. In play mode, or when a binding is already
 * present, it returns true.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public static class EditModeBinder
    {
        public static bool EnsureBindingExists(Component baseComponent, string bindingName,
            ref IBinding<float> binding)
        {
            if (!Application.isPlaying && binding.IsNull())
            {
                binding = Injection.Get<IBinding<float>>(baseComponent, bindingName, false);

                if (binding.IsNull()) return false;
            }

            return true;
        }
    }
}
