/*
 * An axis giving its forward direction and any vector's component along it.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
  public interface IAxis
  {
    Vector3 ForwardDirection();

    float Component(Vector3 v);
  }
}
