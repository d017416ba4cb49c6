/*
 * Copies a World from one binding into a root binding while a point-of-interest trigger reports a
 * stay. It clears that root binding on exit or disable when enabled. source1 and source2 come from
 * the generic base, matching its two type arguments.
 */
using ZALVETIA.Essentials;
using System.Collections;

namespace TelroDex
{
    public class PointOfInterestTriggerWorldBindingDataSetter : InitializationBehaviour<IBinding<World>, RootBinding<World>>
    {
        [Inject, SerializeName]
        IPointOfInterestTrigger trigger;

        [UnityEngine.SerializeField]
        bool setDefaultOnDisable = true;

        [UnityEngine.SerializeField]
        bool setDefaultOnExit = true;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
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

            if (trigger != null)
            {
                trigger.TriggerStay -= Trigger_TriggerStay;
                trigger.TriggerExit -= Trigger_TriggerExit;
            }

            if (setDefaultOnDisable)
            {
                // Clearing on disable also requires setDefaultOnExit, since both go through the
                // exit handler.
                Trigger_TriggerExit();
            }
        }

        private void Trigger_TriggerStay()
        {
            // Each stay writes again, copying whatever the first binding holds at that moment.
            source2.SetImmediate(source1.Data);
        }

        private void Trigger_TriggerExit()
        {
            if (setDefaultOnExit && !source2.IsNull())
            {
                source2.SetImmediate(null);
            }
        }
    }
}
