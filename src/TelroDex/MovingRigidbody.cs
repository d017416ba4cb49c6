/*
 * Lets callers hide or show the game object this component sits on by switching its active state.
 */
using System;
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex {
    public class MovingRigidbody : InitializationBehaviour {

        public bool applyRotation;

        /// <summary>
        ///  Lazy functions
        /// </summary>
        public void Hide()
        {
            // Deactivating also stops this component's updates until Unhide activates the object
            // again.
            gameObject.SetActive(false);
        }

        /// <summary>
        ///  Lazy Function
        /// </summary>
        public void Unhide()
        {
            gameObject.SetActive(true);
        }
    }
}
