using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Lookup of the loaded brick configurations by LEGO brick id.
    /// </summary>
    public static class BrickConfigurationsHandler
    {
        static readonly Dictionary<string, BrickConfiguration> configurationsByLegoId = new Dictionary<string, BrickConfiguration>();

        /// <summary>
        /// Null when no loaded configuration has the id. A miss searches the loaded assets again, so
        /// configurations loaded later are found too.
        /// </summary>
        public static BrickConfiguration GetConfigurationByLegoBrickId(string legoBrickId)
        {
            if (legoBrickId == null)
                return null;

            if (configurationsByLegoId.TryGetValue(legoBrickId, out var configuration) && configuration != null)
                return configuration;

            foreach (var loaded in Resources.FindObjectsOfTypeAll<BrickConfiguration>())
            {
                if (loaded.LegoId == legoBrickId)
                {
                    configurationsByLegoId[legoBrickId] = loaded;
                    return loaded;
                }
            }
            return null;
        }
    }
}
