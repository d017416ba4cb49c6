/*
 * Bindings for construction spots: a root binding, a projection to the spot's bounds in a
 * serialized choice of local or world space, and a pass-through service-to-binding.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
  public class ConstructionSpotRootBinding : RootBinding<ConstructionSpot>
  { }

  public class ConstructionSpotToBoundsBinding : BindingToBinding<ConstructionSpot, Bounds>
  {
    private enum BoundsSpace
    {
      Local,
      World
    }

    [SerializeField]
    private BoundsSpace space;

    protected override Bounds GetData()
    {
      switch (space)
      {
        case BoundsSpace.Local:
          return Source.Data.Bounds.ConstructionSpotBounds;

        case BoundsSpace.World:
          return Source.Data.Bounds.WorldBounds;

        // Not reached for the two declared values; yields a zero-size Bounds at the origin.
        default:
          return new Bounds();
      }
    }
  }

  public class ConstructionSpotToConstructionSpotBinding : ServiceToBinding<ConstructionSpot, ConstructionSpot>
  {
    protected override ConstructionSpot GetData(ConstructionSpot source)
    {
      return source;
    }
  }
}
