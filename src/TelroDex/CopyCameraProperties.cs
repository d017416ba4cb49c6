/*
 * Each LateUpdate copies the source camera's settings onto the destination, so the destination
 * mirrors changes made earlier in the frame.
 */
using UnityEngine;

namespace TelroDex
{
    public class CopyCameraProperties : MonoBehaviour
    {
        [SerializeField] private Camera source;
        [SerializeField] private Camera destination;

        void LateUpdate()
        {
            destination.CopyFrom(source);
        }
    }
}
