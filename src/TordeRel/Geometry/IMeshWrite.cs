/*
 * An object that writes its data into a given Unity Mesh.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
  public interface IMeshWrite
  {
    void Write(Mesh mesh);
  }
}
