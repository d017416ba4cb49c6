/*
 * Admits anchors only if they are build anchors, non-modifiable level bricks always, and other
 * bricks when fully inside the build volume or in a micro spot without intersecting a no-build
 * volume.
 */
namespace TelroDex
{
    public class HasPathToAnchorGraphBrickFilter
    {
        public bool IsInGraph(Brick brick)
        {
            if (brick.IsAnchor)
            {
                return brick.IsBuildAnchor;
            }
            
            if (brick.Source == Brick.BrickSource.LevelBrick_NonModifiable)
            {
                return true;
            }
            
            return (brick.IsCompletelyInsideBuildVolume || brick.IsInMicroSpot) && !brick.IsIntersectingNoBuildVolume;
        }
    }
}
