/*
 * Exposes one key code, either the main key or a chosen modifier, from a bound controller meta
 * container, and gives KeyCode.None when the source is unbound or its data is invalid.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class ControllerMetaToKeyboardKeyCodeBinding : BindingToBinding<ControllerMetaTable.ControllerMetaElementContainer, KeyCode>
    {
        [SerializeField] private KeyCodeType keyCodeType = KeyCodeType.KeyCode;
        /// <summary>
        /// Data is computed even with unbound dependencies because GetData handles that case by
        /// returning KeyCode.None.
        /// </summary>
        protected override bool OnlyValidWhenAllDependenciesBound => false;
        protected override KeyCode GetData()
        {
            if (!Source.IsBound || !Source.Data.Valid)
            {
                return KeyCode.None;
            }
            return GetKeyCode();
        }

        private KeyCode GetKeyCode()
        {
            // Any value outside the four enum members falls back to KeyCode.None.
            return keyCodeType switch
            {
                KeyCodeType.KeyCode => Source.Data.KeyCode1,
                KeyCodeType.Modifier1 => Source.Data.Modifier1KeyCode,
                KeyCodeType.Modifier2 => Source.Data.Modifier2KeyCode,
                KeyCodeType.Modifier3 => Source.Data.Modifier3KeyCode,
                _ => KeyCode.None
            };
        }

        public enum KeyCodeType
        {
            KeyCode, Modifier1, Modifier2, Modifier3
        }
    }
}
