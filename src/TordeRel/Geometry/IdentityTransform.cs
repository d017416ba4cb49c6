/*
 * Gives the neutral transform by forwarding every call to an ExplicitTransform built with zero
 * position, identity rotation and unit scale.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
    public class IdentityTransform : ITransform
    {
        private readonly ITransform transform;

        public IdentityTransform()
        {
            transform = new ExplicitTransform(Vector3.zero, Quaternion.identity, Vector3.one);
        }

        public Vector3 TransformPoint(Vector3 position) => transform.TransformPoint(position);
        public Vector3 TransformDirection(Vector3 direction) => transform.TransformDirection(direction);
        public Quaternion TransformRotation(Quaternion rotation) => transform.TransformRotation(rotation);
        public Matrix4x4 Matrix() => transform.Matrix();
        /// <summary>
        /// The parameter hides the field, so this.transform names the wrapped ExplicitTransform and
        /// the argument is the Unity Transform being set.
        /// </summary>
        public void WritePositionAndRotation(Transform transform) => this.transform.WritePositionAndRotation(transform);
    }
}
