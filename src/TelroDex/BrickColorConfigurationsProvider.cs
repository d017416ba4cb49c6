/*
 * Singleton that finds a brick color configuration by its LegoId in a serialized container.
 */
using ZALVETIA.Essentials;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
    public class BrickColorConfigurationsProvider : SingletonInitializationBehaviour<BrickColorConfigurationsProvider>
    {
        [SerializeField]
        BrickColorConfigurationContainer brickColorsContainer;

        public static BrickColorConfiguration GetColorByLegoColorId(int legoColorId)
        {
            // Returns null when no color matches. When ids repeat, the first match in list order
            // wins. The singleton instance must already exist.
            return instance.brickColorsContainer.Colors.FirstOrDefault(x => x.LegoId == legoColorId);
        }
    }
}
