/*
 * Holds an instruction-machine flag while the IPointOfInterestTrigger on the same GameObject
 * reports a stay, and removes it when the trigger reports an exit. A blank flag defaults to the
 * GameObject name. Disabling unsubscribes and removes the flag, so it does not remain set after
 * the component stops.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

namespace TelroDex
{
    public class PointOfInterestSetFlagTrigger : InitializationBehaviour
    {
        [Injected] private InstructionMachine instructionMachine;
        [SerializeField] private string instructionMachineName;
        private IPointOfInterestTrigger trigger;

        [SerializeField] [Tooltip("Empty for GameObject name")]
        private string flag = "";
        
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), GetService(out instructionMachine, instructionMachineName));

            // The trigger must sit on the same GameObject, since OnEnableEx subscribes to it
            // directly.
            trigger = GetComponent<IPointOfInterestTrigger>();

            if (string.IsNullOrWhiteSpace(flag))
            {
                flag = name;
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            trigger.TriggerStay += Trigger_TriggerStay;
            trigger.TriggerExit += Trigger_TriggerExit;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            if (trigger != null)
            {
                trigger.TriggerStay -= Trigger_TriggerStay;
                trigger.TriggerExit -= Trigger_TriggerExit;
            }

            // Runs even if no stay happened, so the flag is never left set by a disabled
            // component.
            Trigger_TriggerExit();
        }

        private void Trigger_TriggerStay()
        {
            instructionMachine.AddFlag(flag, false);
        }

        private void Trigger_TriggerExit()
        {
            instructionMachine.RemoveFlag(flag, false);
        }
    }
}
