/*
 * Each time gizmos are drawn, looks up a CapsuleCollider on this object or, failing that, on a
 * child.
 */
using UnityEngine;

namespace TelroDex
{
    public class ShowCapsuleColliderRadius : MonoBehaviour
    {
        void OnDrawGizmos()
        {
            CapsuleCollider collider = GetComponent<CapsuleCollider>();
            if (collider == null)
            {
                collider = GetComponentInChildren<CapsuleCollider>();
            }
        }
    }
}
