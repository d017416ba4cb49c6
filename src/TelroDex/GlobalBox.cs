using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// An axis-aligned box in world grid units, given by centre and half extents.
    /// </summary>
    public struct GlobalBox
    {
        public Vector3Int center;
        public Vector3Int extents;
    }
}
