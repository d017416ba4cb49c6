using UnityEngine;

namespace TelroDex.Grid
{
    /// <summary>
    /// Where a brick ends up after a rotation about a pivot, and how it started.
    /// </summary>
    public struct RotationConfiguration
    {
        public Quaternion originalRotation;
        public Quaternion inverseOriginalRotation;
        public Vector3Int targetPosition;
        public Quaternion targetRotation;
        public Vector3Int pivotToTransform;
    }
}
