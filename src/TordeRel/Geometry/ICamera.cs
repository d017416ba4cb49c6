/*
 * A camera description supplying both a view matrix and a projection matrix.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
  public interface ICamera
  {
    ViewMatrix ViewMatrix();

    Matrix4x4 ProjectionMatrix();
  }
}
