/*
 * An object that writes itself onto a given Unity Camera.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
  public interface IUnityCamera
  {
    void Write(Camera camera);
  }
}
