// Stands in for Unity's UnityEngine.WheelCollider: holds its torques and radius; with no physics solver
// the wheel does not turn, so its world pose is the pose of its transform.
namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation;
        }
    }
}
