/*
 * A tangent space that also reports the directed axis it aligns with.
 */
namespace TordeRel.Geometry
{
  public interface IAxisAlignedTangentSpace : ITangentSpace
  {
    IDirectedAxis DirectedAxis();
  }
}
