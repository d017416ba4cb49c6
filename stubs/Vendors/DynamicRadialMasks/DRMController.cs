// Stands in for DRMController of the Dynamic Radial Masks asset (namespace AmazingAssets.DynamicRadialMasks):
// holds the mask's circles (position, radius) and answers the mask value at a point: 1 inside a circle,
// 0 outside. No material is updated.
using System.Collections.Generic;
using UnityEngine;

namespace AmazingAssets.DynamicRadialMasks
{
    public class DRMController : MonoBehaviour
    {
        public List<Vector3> positions = new List<Vector3>();
        public List<float> radiuses = new List<float>();

        public float GetMaskValue(Vector3 position)
        {
            for (int i = 0; i < positions.Count && i < radiuses.Count; i++)
            {
                if (Vector3.Distance(positions[i], position) <= radiuses[i])
                {
                    return 1f;
                }
            }
            return 0f;
        }
    }
}
