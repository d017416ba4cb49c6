using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class PoseHelper
    {
        public static Pose GetInverseTransformedBy(this Pose p, Pose lhs)
        {
            // The position is offset and rotated into lhs's frame; unlike the Transform
            // overload, no scale is applied since a Pose carries none.
            return new Pose
            {
                position = Quaternion.Inverse(lhs.rotation) * (p.position - lhs.position),
                rotation = Quaternion.Inverse(lhs.rotation) * p.rotation
            };
        }

        public static Pose GetInverseTransformedBy(this Pose p, Transform lhs)
        {
            return new Pose
            {
                position = lhs.InverseTransformPoint(p.position),
                rotation = Quaternion.Inverse(lhs.rotation) * p.rotation
            };
        }
    }
}
