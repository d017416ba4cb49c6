/*
 * A mesh exposed as a sequence of triangles, with an emptiness check.
 */
using System.Collections.Generic;

namespace TordeRel.Geometry
{
  public interface ITriangleMesh
  {
    IEnumerable<Triangle> Triangles();

    bool IsEmpty();
  }
}
