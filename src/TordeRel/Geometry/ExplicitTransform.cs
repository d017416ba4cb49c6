using UnityEngine;

namespace TordeRel.Geometry
{
    /// <summary>
    /// A transform given by fixed position, rotation and scale, applied in that order as in a Unity
    /// Transform: scale, then rotate, then translate.
    /// </summary>
    public class ExplicitTransform : ITransform
    {
        private readonly Vector3 position;
        private readonly Quaternion rotation;
        private readonly Vector3 scale;

        public ExplicitTransform(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        public Vector3 TransformPoint(Vector3 position) => this.position + rotation * Vector3.Scale(scale, position);
        /// <summary>
        /// Rotation only; like Transform.TransformDirection, scale does not apply.
        /// </summary>
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Quaternion TransformRotation(Quaternion rotation) => this.rotation * rotation;
        public Matrix4x4 Matrix() => Matrix4x4.TRS(position, rotation, scale);
        public void WritePositionAndRotation(Transform transform) => transform.SetPositionAndRotation(position, rotation);
    }
}
