/*
 * Builds the world-space axis-aligned box around a BoxCollider by transforming its eight local
 * corners through the collider's transform.
 */
using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class BoxColliderHelper
    {
        /// <summary>
        /// The world-space axis-aligned bounds of the collider's box, from its eight transformed
        /// corners.
        /// </summary>
        public static Bounds GetWorldBounds(BoxCollider boxCollider)
        {
            var transform = boxCollider.transform;
            var extents = boxCollider.size * 0.5f;
            // The transformed center lies inside the transformed corners, so starting the box
            // there does not enlarge the result.
            var bounds = new Bounds(transform.TransformPoint(boxCollider.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                // This uses the same bit layout as BoundsHelper. For example, i = 3 gives offsets
                // (+x, +y, -z) from the center.
                var corner = boxCollider.center + new Vector3(
                    (i & 1) == 0 ? -extents.x : extents.x,
                    (i & 2) == 0 ? -extents.y : extents.y,
                    (i & 4) == 0 ? -extents.z : extents.z);
                bounds.Encapsulate(transform.TransformPoint(corner));
            }
            return bounds;
        }
    }
}
