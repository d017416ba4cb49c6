/*
 * Each LateUpdate gives this object the main camera's rotation, so it keeps facing the same way as
 * the view.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class RotateGlobe : InitializationBehaviour {
        private void LateUpdate() {
            transform.rotation = Camera.main.transform.rotation;
        }
    }
}
