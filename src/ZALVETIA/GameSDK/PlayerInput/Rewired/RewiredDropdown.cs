/*
 * Lets a Rewired action step a TMP or legacy UI dropdown to its next option, wrapping to the first
 * after the last, while a pointer click only raises Performed.
 */
using TMPro;
using UnityEngine.EventSystems;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredDropdown : RewiredSelectable, IPointerClickHandler
    {
        public TMP_Dropdown Dropdown_TMP => Selectable as TMP_Dropdown;
        public UnityEngine.UI.Dropdown Dropdown => Selectable as UnityEngine.UI.Dropdown;
        public void OnPointerClick(PointerEventData eventData)
        {
            InvokePerformed();
        }
        protected override void _Pressed(bool autoPerformed)
        {
            if (Dropdown_TMP != null && Dropdown_TMP.options.Count > 0)
            {
                // Wraps around, for example with 3 options value 2 becomes (2 + 1) % 3 = 0; an
                // empty option list is left untouched.
                Dropdown_TMP.value = (Dropdown_TMP.value + 1) % Dropdown_TMP.options.Count;
            }

            if (Dropdown != null && Dropdown.options.Count > 0)
            {
                Dropdown.value = (Dropdown.value + 1) % Dropdown.options.Count;
            }
        }
    }
}
