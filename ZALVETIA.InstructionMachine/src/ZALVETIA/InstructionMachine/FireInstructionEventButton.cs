/*
 * A button that fires a static instruction event when clicked. Waiting handlers can react to that
 * event.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class FireInstructionEventButton : CSButton
    {
        [SerializeField] string _eventName = "Auto";

        private string EventName
        {
            get
            {
                // The value "Auto" is replaced by the GameObject's name on first use and then
                // kept.
                if (_eventName == "Auto")
                    _eventName = name;
                return _eventName;
            }
        }

        protected override void OnClicked()
        {
            InstructionMachine.FireInstructionEvent(EventName);
        }
    }
}
