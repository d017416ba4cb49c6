// Stands in for Cinemachine's CinemachineImpulseSource (namespace Cinemachine): a component that sends
// a camera-shake impulse to listening virtual cameras. Plain: counts the impulses generated; nothing
// shakes.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>The stand-in's own count of impulses generated, for tests.</summary>
        public int impulseCount;

        public void GenerateImpulse()
        {
            impulseCount++;
        }
    }
}
