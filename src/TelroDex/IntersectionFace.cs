/*
 * One face of the brick-to-build-volume boundary: its world-space centre and the axis normal
 * pointing out of the volume.
 */
using UnityEngine;

namespace TelroDex
{
    public struct IntersectionFace
    {
        public readonly Vector3Int position;
        public readonly Vector3Int normal;

        public IntersectionFace(Vector3Int position, Vector3Int normal)
        {
            this.position = position;
            this.normal = normal;
        }
    }
}
