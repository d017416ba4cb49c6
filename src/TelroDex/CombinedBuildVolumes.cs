using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// The build volumes of a construction spot: the grid bounds on this object and its children.
    /// </summary>
    public class CombinedBuildVolumes : MonoBehaviour
    {
        readonly List<TransformLegoGridBounds> volumes = new List<TransformLegoGridBounds>();
        readonly List<BoundsInt> gridBoundsWS = new List<BoundsInt>();

        /// <summary>
        /// The volumes' current world bounds; the list is reused on every read.
        /// </summary>
        public List<BoundsInt> GridBounds_WS
        {
            get
            {
                GetComponentsInChildren(volumes);
                gridBoundsWS.Clear();
                foreach (var volume in volumes)
                {
                    gridBoundsWS.Add(volume.WorldBoundsInt);
                }
                return gridBoundsWS;
            }
        }
    }
}
