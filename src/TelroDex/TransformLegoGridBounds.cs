using UnityEngine;
using ZALVETIA.Essentials.Math;

namespace TelroDex
{
    /// <summary>
    /// Grid bounds given by the transform: a box centred on its position, as large as its scale
    /// (in LDraw units). Its construction spot's space is the space of the nearest construction spot
    /// up the hierarchy, or world space without one.
    /// </summary>
    public class TransformLegoGridBounds : ZALVETIA.Essentials.InitializationBehaviour
    {
        ConstructionSpot constructionSpot;

        Transform ConstructionSpotTransform
        {
            get
            {
                if (constructionSpot == null)
                    constructionSpot = GetComponentInParent<ConstructionSpot>(true);
                return constructionSpot != null ? constructionSpot.transform : null;
            }
        }

        public Bounds WorldBounds
        {
            get
            {
                var size = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
            }
        }

        public BoundsInt WorldBoundsInt => WorldBounds.RoundToInt();

        public Bounds ConstructionSpotBounds
        {
            get
            {
                var spot = ConstructionSpotTransform;
                return spot == null ? WorldBounds : BoundsHelper.TransformBounds(spot.worldToLocalMatrix * transform.localToWorldMatrix, new Bounds(Vector3.zero, Vector3.one));
            }
        }

        public BoundsInt ConstructionSpotBoundsInt => ConstructionSpotBounds.RoundToInt();

        /// <summary>
        /// The offset that moves bounds (in construction spot space) back inside these bounds, on
        /// each axis the least needed; true when an offset was needed. Bounds larger than these are
        /// aligned at their minimum.
        /// </summary>
        public bool ClampToBounds(BoundsInt bounds, out Vector3Int offset)
        {
            var limits = ConstructionSpotBoundsInt;
            offset = Vector3Int.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                if (bounds.min[axis] < limits.min[axis])
                    offset[axis] = limits.min[axis] - bounds.min[axis];
                else if (bounds.max[axis] > limits.max[axis])
                    offset[axis] = limits.max[axis] - bounds.max[axis];
            }
            return offset != Vector3Int.zero;
        }
    }
}
