// Stand-in for UnityEngine.Rigidbody and joints: values held, forces accumulated; no solver integrates them.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public class Rigidbody : Component
    {
        private float _mass = 1f;
        private Vector3 _accumulatedForce;
        private Vector3 _accumulatedTorque;
        private bool _sleeping;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public float sleepThreshold { get; set; } = 0.005f;
        public float maxAngularVelocity { get; set; } = 7f;

        /// <summary>Clamped to a tiny positive value, as Unity does.</summary>
        public float mass
        {
            get { return _mass; }
            set { _mass = Mathf.Max(1e-07f, value); }
        }

        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public Vector3 position
        {
            get { return transform.position; }
            // Unlike Unity, where a position set here reaches the transform only after the next
            // physics step, this stub writes the transform at once.
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>Force and Acceleration accumulate for the simulation step; Impulse and VelocityChange change the velocity at once.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _accumulatedForce += force; break;
                case ForceMode.Acceleration: _accumulatedForce += force * _mass; break;
                case ForceMode.Impulse: velocity += force / _mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
            _sleeping = false;
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddForce(new Vector3(x, y, z), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _accumulatedTorque += torque; break;
                case ForceMode.Acceleration: _accumulatedTorque += torque * _mass; break;
                // Divides the angular impulse by mass, where Unity scales it by the inverse
                // inertia tensor, so spin from an impulse differs from Unity's. AddForceAtPosition
                // passes its torque through here too.
                case ForceMode.Impulse: angularVelocity += torque / _mass; break;
                case ForceMode.VelocityChange: angularVelocity += torque; break;
            }
            _sleeping = false;
        }

        /// <summary>A force at a point adds the force and the torque it exerts about the centre of mass.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 offset = worldCenterOfMass - explosionPosition;
            float distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
                return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = distance > 0f ? offset / distance : Vector3.up;
            if (upwardsModifier != 0f)
                direction = (direction + Vector3.up * upwardsModifier).normalized;
            AddForce(direction * (explosionForce * falloff), mode);
        }

        public void MovePosition(Vector3 position)
        {
            // Moves at once in this stub. Unity applies MovePosition during the next physics step,
            // interpolating a kinematic body.
            this.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            this.rotation = rotation;
        }

        public void Sleep() { _sleeping = true; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public ArticulationBody connectedArticulationBody { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = Mathf.Infinity;
        public float breakTorque { get; set; } = Mathf.Infinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;
    }

    public class FixedJoint : Joint { }

    public class HingeJoint : Joint
    {
        public bool useSpring { get; set; }
        public bool useMotor { get; set; }
        public bool useLimits { get; set; }
        public JointMotor motor { get; set; }
        public JointLimits limits { get; set; }
        public JointSpring spring { get; set; }
        /// <summary>
        /// Fixed at zero in this stub, as is velocity below. Unity reports the hinge's current
        /// angle in degrees and its angular velocity.
        /// </summary>
        public float angle => 0f;
        public float velocity => 0f;
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis { get; set; } = Vector3.up;
        public bool configuredInWorldSpace { get; set; }
        public bool swapBodies { get; set; }
        public float projectionAngle { get; set; } = 180f;
        public float projectionDistance { get; set; } = 0.1f;
        public JointProjectionMode projectionMode { get; set; }
        public JointDrive slerpDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public JointDrive angularXDrive { get; set; }
        public RotationDriveMode rotationDriveMode { get; set; }
        public Vector3 targetAngularVelocity { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
        public JointDrive zDrive { get; set; }
        public JointDrive yDrive { get; set; }
        public JointDrive xDrive { get; set; }
        public Vector3 targetVelocity { get; set; }
        public Vector3 targetPosition { get; set; }
        public SoftJointLimit angularZLimit { get; set; }
        public SoftJointLimit angularYLimit { get; set; }
        public SoftJointLimit highAngularXLimit { get; set; }
        public SoftJointLimit lowAngularXLimit { get; set; }
        public SoftJointLimit linearLimit { get; set; }
        public SoftJointLimitSpring angularYZLimitSpring { get; set; }
        public SoftJointLimitSpring angularXLimitSpring { get; set; }
        public SoftJointLimitSpring linearLimitSpring { get; set; }
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
    }
}
