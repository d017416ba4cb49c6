// Stands in for the joint settings of Unity's physics: SpringJoint, CharacterJoint, ArticulationBody and
// the value types of joint motors, springs, limits and drives (JointMotor, JointSpring, JointLimits,
// SoftJointLimit, SoftJointLimitSpring, JointDrive) with their enums. Values are held; nothing is solved.
namespace UnityEngine
{
    public enum ConfigurableJointMotion
    {
        Locked = 0,
        Limited = 1,
        Free = 2
    }

    public enum RotationDriveMode
    {
        XYAndZ = 0,
        Slerp = 1
    }

    public enum JointProjectionMode
    {
        None = 0,
        PositionAndRotation = 1
    }

    public struct JointMotor
    {
        public float targetVelocity { get; set; }
        public float force { get; set; }
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    public struct SoftJointLimit
    {
        public float limit { get; set; }
    }

    public struct SoftJointLimitSpring
    {
        public float spring { get; set; }
        public float damper { get; set; }
    }

    /// <summary>
    /// Empty here, unlike Unity's JointDrive, which carries position spring, damper and maximum
    /// force; ArticulationBody above likewise has no members.
    /// </summary>
    public struct JointDrive
    {
    }

    public class ArticulationBody : Behaviour
    {
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float tolerance { get; set; } = 0.025f;
    }

    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis { get; set; } = Vector3.up;
        public SoftJointLimitSpring twistLimitSpring { get; set; }
        public SoftJointLimitSpring swingLimitSpring { get; set; }
        public SoftJointLimit lowTwistLimit { get; set; }
        public SoftJointLimit highTwistLimit { get; set; }
        public SoftJointLimit swing1Limit { get; set; }
        public SoftJointLimit swing2Limit { get; set; }
        public bool enableProjection { get; set; }
        public float projectionDistance { get; set; } = 0.1f;
        public float projectionAngle { get; set; } = 180f;
    }
}
