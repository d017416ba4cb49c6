using System.Collections.Generic;
using UnityEngine;

namespace TelroDex.Grid
{
    /// <summary>
    /// Checks planned rotations: a brick turned out of the spot's bounds is shifted back inside,
    /// and the rotation is refused when any brick would overlap something at its target.
    /// </summary>
    public static class SmartBrickRotator
    {
        /// <summary>
        /// Adjusts the configurations in place. isSelectedBrickInRotation is false when the first
        /// (selected) brick had to be shifted, so it no longer turns about the pivot.
        /// </summary>
        public static bool SmartRotate(IList<Brick> bricks, List<RotationConfiguration> rotationConfigurations, Vector3Int pivot,
            ConstructionSpot targetSpot, out bool isSelectedBrickInRotation)
        {
            isSelectedBrickInRotation = true;
            for (int i = 0; i < bricks.Count; i++)
            {
                var brick = bricks[i];
                var configuration = rotationConfigurations[i];
                int rotation = LegoGrid.AlignRotation(configuration.targetRotation);

                var bounds = BrickBoundsHelper.Transform(brick.BrickConfiguration.LocalBounds, configuration.targetPosition, rotation);
                if (targetSpot.Bounds != null && targetSpot.Bounds.ClampToBounds(bounds, out var offset))
                {
                    configuration.targetPosition += offset;
                    configuration.pivotToTransform = configuration.targetPosition - pivot;
                    rotationConfigurations[i] = configuration;
                    if (i == 0)
                        isSelectedBrickInRotation = false;
                }

                if (Intersector.OverlapBrick(brick, configuration.targetPosition, rotation, bricks))
                    return false;
            }
            return true;
        }
    }
}
