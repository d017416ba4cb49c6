/*
 * What occupies one local grid cell, including bricks that overlap the build volume.
 */
namespace TelroDex.LocalGrid
{
    public enum Cell
    {
        Empty,
        OccupiedByBrick,
        BrickOverlappingWithBuildVolume,
    }
}
