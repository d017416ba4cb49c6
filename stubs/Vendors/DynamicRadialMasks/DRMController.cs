// Stands in for DRMController of the Dynamic Radial Masks asset (namespace AmazingAssets.DynamicRadialMasks):
// holds the mask's circles (position, radius, edge size) and answers the mask value at a point: 1 inside a
// circle, fading to 0 across its edge (the band of the edge size inside the radius), 0 outside; where circles
// overlap, the highest value. No material is updated.
using System.Collections.Generic;
using UnityEngine;

namespace AmazingAssets.DynamicRadialMasks
{
    public class DRMController : MonoBehaviour
    {
        public List<Vector3> positions = new List<Vector3>();
        public List<float> radiuses = new List<float>();
        /// <summary>Per circle; a circle without one (or with 0) has a hard edge.</summary>
        public List<float> edgeSizes = new List<float>();

        public float GetMaskValue(Vector3 position)
        {
            float value = 0f;
            for (int i = 0; i < positions.Count && i < radiuses.Count; i++)
            {
                float inside = radiuses[i] - Vector3.Distance(positions[i], position);
                float edge = i < edgeSizes.Count ? edgeSizes[i] : 0f;
                value = Mathf.Max(value, edge > 0f ? Mathf.Clamp01(inside / edge) : inside >= 0f ? 1f : 0f);
            }
            return value;
        }
    }
}
