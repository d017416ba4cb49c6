/*
 * An axis that also says whether it points negative or positive.
 */
namespace TordeRel.Geometry
{
  public interface IDirectedAxis : IAxis
  {
    Direction1D Direction1D();
  }
}
