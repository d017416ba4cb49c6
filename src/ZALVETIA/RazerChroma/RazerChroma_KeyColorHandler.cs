/*
 * Applies a color to one key on a named Chroma layer, taking the key and the color from two
 * bindings. Whenever a service changes, any key color applied earlier is removed before the
 * current binding values are applied. Disabling the component removes it too. setKey and setColor
 * record exactly what was applied so that the same pair can be removed, and KeyCode.None marks
 * that nothing is applied.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.RazerChroma
{
    public class RazerChroma_KeyColorHandler : InitializationBehaviour
    {
        [SerializeField] string layer;

        [SerializeField, HideInInspector] string keyCodeBindingName;
        [SerializeField, HideInInspector] string colorBindingName;

        [Injected] RazerChromaEffectsManager effectManager;
        [Injected] IBinding<KeyCode> keyCodeBinding;
        [Injected] IBinding<Color> colorBinding;

        /// <summary>
        /// KeyCode.None means no color is currently applied by this component.
        /// </summary>
        KeyCode setKey;
        Color setColor;

        protected override IEnumerable AwakeEx()
        {
            // The color and key-code bindings are resolved by their hidden serialized names.
            yield return WaitAll(base.AwakeEx(),
                GetService(out effectManager),
                GetService(out colorBinding, colorBindingName, false, true, true),
                GetService(out keyCodeBinding, keyCodeBindingName, false, true, true));
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            if (setKey != KeyCode.None)
            {
                // The stored key and color are passed, not the current binding values, because the
                // bindings may have changed since they were applied.
                effectManager.RemoveKeyColor(layer, setKey, setColor);
                setKey = KeyCode.None;
            }
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // Removing the old entry first keeps a previous key lit from staying on after the key
            // binding changes.
            if (setKey != KeyCode.None)
            {
                effectManager.RemoveKeyColor(layer, setKey, setColor);
                setKey = KeyCode.None;
            }

            // Both bindings must hold data, otherwise nothing is applied and setKey stays None.
            if (!colorBinding.IsBound || !keyCodeBinding.IsBound)
            {
                return;
            }

            setKey = keyCodeBinding.Data;
            setColor = colorBinding.Data;
            effectManager.KeyColor(layer, setKey, setColor);
        }
    }
}
