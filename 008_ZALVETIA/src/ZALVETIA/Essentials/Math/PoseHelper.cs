using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class PoseHelper
    {
        public static Pose GetInverseTransformedBy(this Pose p, Pose lhs)
        {
            // The position is only offset, not rotated or scaled into lhs's frame; the Transform
            // overload applies both.
            return new Pose
            {
                position = p.position - lhs.position,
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
