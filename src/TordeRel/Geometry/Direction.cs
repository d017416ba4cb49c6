/*
 * Signed directions: the absolute value picks the axis (1 X, 2 Y, 3 Z) and the sign picks the
 * side.
 */
namespace TordeRel.Geometry
{
  public enum Direction1D
  {
    Negative = -1,
    Positive = +1
  }

  public enum Direction2D
  {
    NegativeX = -1,
    PositiveX = +1,
    NegativeY = -2,
    PositiveY = +2,
  }

  public enum Direction3D
  {
    NegativeX = -1,
    PositiveX = +1,
    NegativeY = -2,
    PositiveY = +2,
    NegativeZ = -3,
    PositiveZ = +3,
    /// <summary>
    /// These aliases share values with existing members, so they compare equal to them.
    /// </summary>
    up = PositiveY,
    left = NegativeX,
    right = PositiveX,
  }
}
