/*
 * Tangent, bitangent and normal vectors, plus a tangent-to-object matrix and attribute forms of
 * the tangent and normal.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
  public interface ITangentSpace
  {
    Vector3 Tangent();

    Vector3 Bitangent();

    Vector3 Normal();

    Matrix4x4 TangentToObjectMatrix();

    TangentAttribute TangentAttribute();

    NormalAttribute NormalAttribute();
  }
}
