/*
 * Turns Unity trigger callbacks into two events: TriggerStay fires on every enter and stay
 * contact, and TriggerExit fires on exit and, if enabled, when the component is disabled.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class PointOfInterestTrigger : InitializationBehaviour, IPointOfInterestTrigger
    {
        [SerializeField]
        bool exitTriggerOnDisable = true;

        public event System.Action TriggerStay;
        public event System.Action TriggerExit;

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            if (exitTriggerOnDisable)
            {
                Exit();
            }
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            // Entering counts as a stay, so listeners already react on the first contact.
            OnTriggerStay(other);
        }
        protected virtual void OnTriggerStay(Collider other)
        {
            TriggerStay?.Invoke();
        }
        protected virtual void OnTriggerExit(Collider other)
        {
            Exit();
        }

        protected virtual void Exit()
        {
            TriggerExit?.Invoke();
        }
    }
}
