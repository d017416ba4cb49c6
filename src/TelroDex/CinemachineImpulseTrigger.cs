using Cinemachine;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Shakes the camera through the impulse source on this object.
    /// </summary>
    [RequireComponent(typeof(CinemachineImpulseSource))]
    public class CinemachineImpulseTrigger : MonoBehaviour
    {
        public void Trigger()
        {
            GetComponent<CinemachineImpulseSource>().GenerateImpulse();
        }
    }
}
