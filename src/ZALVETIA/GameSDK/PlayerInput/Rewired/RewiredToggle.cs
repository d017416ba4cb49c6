/*
 * Binds a UI Toggle to a RewiredSelectable: a press flips isOn, and every change of the value,
 * from any source, raises the performed event through the onValueChanged listener added on enable
 * and removed on disable.
 */
using UnityEngine;
using Rewired;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredToggle : RewiredSelectable
    {
        public UnityEngine.UI.Toggle Toggle
        {
            get { return this.Selectable as UnityEngine.UI.Toggle; }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            this.Toggle.onValueChanged.AddListener(this.Toggled);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            this.Toggle.onValueChanged.RemoveListener(this.Toggled);
        }

        private void Toggled(bool arg0)
        {
            this.InvokePerformed();
        }

        /// <summary>
        /// Only flips the value; Toggled raises performed once the change fires onValueChanged.
        /// </summary>
        protected override void _Pressed(bool autoPerformed)
        {
            this.Toggle.isOn = !this.Toggle.isOn;
        }
    }
}
