using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex
{
    /// <summary>
    /// The no-build volumes of a construction spot.
    /// </summary>
    public class NoBuildVolumeRegistry : RegistryComponent<TransformLegoGridBounds>
    {
        readonly List<BoundsInt> worldBoundsInts = new List<BoundsInt>();

        /// <summary>
        /// The registered volumes' current world bounds; the list is reused on every read.
        /// </summary>
        public List<BoundsInt> WorldBoundsInts
        {
            get
            {
                worldBoundsInts.Clear();
                foreach (var volume in Elements)
                {
                    if (volume != null)
                        worldBoundsInts.Add(volume.WorldBoundsInt);
                }
                return worldBoundsInts;
            }
        }
    }
}
