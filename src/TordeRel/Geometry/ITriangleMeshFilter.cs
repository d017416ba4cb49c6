/*
 * Applies a filter to a triangle mesh, returning a TriangleMeshFilterResult.
 */
namespace TordeRel.Geometry
{
  public interface ITriangleMeshFilter
  {
    TriangleMeshFilterResult Filter(ITriangleMesh triangleMesh);
  }
}
