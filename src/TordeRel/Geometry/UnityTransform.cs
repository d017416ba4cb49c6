/*
 * Adapts a live Unity Transform, reading its current state on each call, so results follow later
 * moves of that object.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
    public class UnityTransform : ITransform
    {
        private readonly Transform transform;

        public UnityTransform(Transform transform)
        {
            this.transform = transform;
        }

        public Vector3 TransformPoint(Vector3 position) => transform.TransformPoint(position);
        public Vector3 TransformDirection(Vector3 direction) => transform.TransformDirection(direction);
        /// <summary>
        /// The wrapped world rotation is applied on the left of the given rotation.
        /// </summary>
        public Quaternion TransformRotation(Quaternion rotation) => transform.rotation * rotation;
        public Matrix4x4 Matrix() => transform.localToWorldMatrix;
        /// <summary>
        /// Copies world position and rotation onto the given transform; scale is not copied.
        /// </summary>
        public void WritePositionAndRotation(Transform transform) => transform.SetPositionAndRotation(this.transform.position, this.transform.rotation);
    }
}
