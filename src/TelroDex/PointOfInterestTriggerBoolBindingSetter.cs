/*
 * Writes a boolean into a root binding from a point-of-interest trigger. A stay sets the
 * configured value, and an exit sets its inverse when that option is on. Handlers are attached on
 * enable and detached on disable, where the exit handling can also run.
 */
using ZALVETIA.Essentials;
using System.Collections;

namespace TelroDex
{
    public class PointOfInterestTriggerBoolBindingSetter : InitializationBehaviour
    {
        [Inject, SerializeName]
        RootBinding<bool> binding;

        [Inject, SerializeName]
        IPointOfInterestTrigger trigger;

        [UnityEngine.SerializeField]
        bool setToValue = true;

        [UnityEngine.SerializeField]
        bool setInverseValueOnTriggerExit = true;

        [UnityEngine.SerializeField]
        bool setDefaultOnDisable = true;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out binding),
                GetService(out trigger));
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

            // Guarded against a trigger that was never resolved.
            if(trigger != null)
            { 
                trigger.TriggerStay -= Trigger_TriggerStay;
                trigger.TriggerExit -= Trigger_TriggerExit;
            }

            if (setDefaultOnDisable)
            {
                // Even with this on, nothing is written when inverse-on-exit is off, since this
                // call reuses the exit handler.
                Trigger_TriggerExit();
            }
        }

        private void Trigger_TriggerStay()
        {
            binding.SetImmediate(setToValue);
        }

        private void Trigger_TriggerExit()
        {
            if (setInverseValueOnTriggerExit)
            {
                binding.SetImmediate(!setToValue);
            }
        }
    }
}
