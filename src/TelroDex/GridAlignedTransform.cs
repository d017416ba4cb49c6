/*
 * Memberless component, at most one per object, running in both edit and play mode.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class GridAlignedTransform : MonoBehaviour
    {
        
    }
}
