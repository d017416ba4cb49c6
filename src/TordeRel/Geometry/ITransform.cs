/*
 * Transforms points, directions and rotations, gives its matrix, and writes position and rotation
 * onto a Unity Transform.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
  public interface ITransform
  {
    Vector3 TransformPoint(Vector3 position);

    Vector3 TransformDirection(Vector3 direction);

    Quaternion TransformRotation(Quaternion rotation);

    Matrix4x4 Matrix();

    void WritePositionAndRotation(Transform transform);
  }
}
