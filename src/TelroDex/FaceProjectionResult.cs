using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Result of projecting a brick face along an axis; modes are ordered, a higher one outranks a
    /// lower one.
    /// </summary>
    public struct FaceProjectionResult
    {
        public enum Mode
        {
            HitNothing = 0,
            HitFace = 1,
            ClosestFaceTooFar = 2,
            CurrentlyTouching = 3,
            CurrentlyTouchingNotConnected = 4,
        }

        public int distanceAlongAxis;
        public Mode mode;
        public Collider collider;
    }
}
