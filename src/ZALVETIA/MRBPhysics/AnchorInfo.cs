/*
 * Holds a reference to one simulated brick and nothing else.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameCollections;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
    // ReSharper disable once InconsistentNaming
    public class AnchorInfo
    {
        public TelroDex.SimulatedBrick brick;
    }
}
