/*
 * Base for touch pads that turns pointer down and pointer up events into abstract calls for
 * subclasses.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TelroDex {
    public abstract class Pad : InitializationBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private KeyCode debugKeyCode;

        protected abstract void OnPointerDown();
        protected abstract void OnPointerUp();
        /// <summary>
        /// Empty hook, so subclasses can add per-frame logic.
        /// </summary>
        protected virtual void Update() { }

        /// <summary>
        /// The explicit interface implementations drop the event data, so subclasses see only the
        /// press and the release.
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            OnPointerDown();
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            OnPointerUp();
        }
    }
}
