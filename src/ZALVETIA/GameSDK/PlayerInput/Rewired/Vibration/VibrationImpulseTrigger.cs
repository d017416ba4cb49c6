/*
 * Schedules VibrationImpulses with the serialized force, duration and sides, optionally once on
 * enable and then repeatedly from LateUpdate at a fixed interval. Before each automatic trigger it
 * moves itself to ImpulsePosition when that is set. The handle of the last impulse is kept so a
 * new trigger or disabling can cancel it.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using static ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration.VibrationImpulse;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration
{
    public class VibrationImpulseTrigger : InitializationBehaviour
    {
        [SerializeField]float force = 1f;
        [SerializeField, Tooltip("-1 == until deactivation")] float duration = 1f;
        [SerializeField, Tooltip("If duration of lastImpulse was -1 it always gets cancelled")] private bool cancelLastImpulseOnTrigger = true;
        [SerializeField] bool cancelInpulseOnDisable = true;
        [SerializeField] Transform impulsePosition;
        [SerializeField, Tooltip("-1 = Disabled")] float autoTriggerInLateUpdateInterval = 0.1f;
        [SerializeField]bool triggerOnEnable = false;
        [SerializeField]ForceImpactEnum forceImpact = ForceImpactEnum.Left | ForceImpactEnum.Right;
        float currentAutoTriggerInterval;

        public Transform ImpulsePosition { get => impulsePosition; set => impulsePosition = value; }
        public float Force { get => force; set => force = value; }
        public float Duration { get => duration; set => duration = value; }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            if (triggerOnEnable)
            {
                Trigger();
                // Delays the first automatic trigger by one interval so enabling does not fire
                // twice.
                currentAutoTriggerInterval += autoTriggerInLateUpdateInterval;
            }
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            currentAutoTriggerInterval = 0;
            if (cancelInpulseOnDisable)
                currentHandle.Cancel();
        }

        /// <summary>
        /// The finally block subtracts deltaTime every frame, even on early return; with an
        /// interval of 0.1 at 60 fps, about every sixth frame triggers. An interval of -1 skips all
        /// of this.
        /// </summary>
        void LateUpdate()
        {
            if (autoTriggerInLateUpdateInterval == -1)
                return;

            try
            {
                if (currentAutoTriggerInterval > 0)
                    return;
                currentAutoTriggerInterval += autoTriggerInLateUpdateInterval;

                if (ImpulsePosition != null)
                    this.transform.position = ImpulsePosition.position;
                Trigger();
            }
            finally
            {
                currentAutoTriggerInterval -= Time.deltaTime;
            }
        }

        VibrationImpulseHandle currentHandle;
        public void Trigger()
        {
            // An open-ended previous impulse is always cancelled, so such impulses never pile up;
            // cancelling a default handle does nothing.
            if (cancelLastImpulseOnTrigger || (currentHandle.Valid && currentHandle.Impulse.Duration == -1))
                currentHandle.Cancel();
            var impulse = new VibrationImpulse(Force, Duration, forceImpact);
            // Overwrites the stored handle with the new impulse's handle.
            impulse.Schedule(out currentHandle);
        }
    }
}
