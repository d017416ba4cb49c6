using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Single responsibility: create the BrickConfiguration given a serialized brick, independently of all
    /// the implementation details and dependencies of brick instantiations (e.g. creation UI), so that
    /// we could reuse this class for displaying ghost constructions.
    /// </summary>
    public static class PlayModeBrickShapeAndColorCreator
    {
        /// <summary>
        /// An unknown brick id is logged and returns default, which has no brick configuration.
        /// </summary>
        public static BrickShapeAndColor Create(SerializedBrick serializedBrick)
        {
            var brickConfiguration = BrickConfigurationsHandler.GetConfigurationByLegoBrickId(serializedBrick.LegoBrickId);
            if (brickConfiguration == null)
            {
                CSDebug.LogError("BrickConfiguration of serializedBrick not found! LegoBrickId: " + serializedBrick.LegoBrickId);
                return default;
            }

            // Composite bricks are built without a colour, and the saved colour id is ignored.
            if (brickConfiguration.MeshConfiguration.IsComposite)
            {
                return new BrickShapeAndColor(brickConfiguration);
            }
            
            var color = BrickColorConfigurationsProvider.GetColorByLegoColorId(serializedBrick.LegoColorId);
            return new BrickShapeAndColor(brickConfiguration, color);
        }
    }
}
