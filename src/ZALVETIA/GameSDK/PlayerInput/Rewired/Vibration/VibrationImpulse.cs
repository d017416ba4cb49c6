/*
 * Describes one vibration: its force, an optional world position, which side or sides it acts on,
 * and a duration where -1 means it runs until stopped. Schedule stamps the end time and passes a
 * VibrationImpulseHandle built from the impulse to VibrationImpulseModule.
 */
using System;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration
{
    public struct VibrationImpulse
    {
        [Flags]
        public enum ForceImpactEnum
        {
            Left = 1 << 0,
            Right = 1 << 1,
        }

        /// <summary>
        /// -1 means there is no end time. Both constructors set it, and Schedule keeps it when
        /// Duration is -1.
        /// </summary>
        internal float EndTime { get; private set; }

        /// <summary>
        /// Example: Duration 0.5 scheduled at Time.time 10 gives EndTime 10.5, so at 10.2 this
        /// returns 0.3, and it turns negative after 10.5.
        /// </summary>
        internal float RemainingTime
        {
            get
            {
                if (this.EndTime == -1)
                {
                    return -1;
                }
                else
                {
                    return this.EndTime - Time.time;
                }
            }
        }

        /// <summary>
        /// Only the constructors set this to true, so a default-initialized impulse is invalid and
        /// Schedule refuses it.
        /// </summary>
        internal bool Valid { get; private set; }

        public Vector3 WorldPosition { get; private set; }
        public float Force { get; private set; }

        /// <summary>
        /// set the forceImpact to multiple left and right for a directionless vibration
        /// </summary>
        public ForceImpactEnum ForceImpact { get; private set; }

        /// <summary>
        /// Duration of the vibration. Set to -1 for infinite until stopped manually
        /// </summary>
        public float Duration { get; private set; }

        /// <summary>
        /// The default ForceImpact combines Left and Right, flag value 3.
        /// </summary>
        public VibrationImpulse(float force, float duration = -1, ForceImpactEnum forceImpact = ForceImpactEnum.Right | ForceImpactEnum.Left)
        {
            this.Valid = true;
            this.WorldPosition = new Vector3();
            this.Force = force;
            this.ForceImpact = forceImpact;
            this.Duration = duration;

            this.EndTime = -1;
        }

        public VibrationImpulse(float force, Vector3 worldPosition, float duration = -1, ForceImpactEnum forceImpact = ForceImpactEnum.Right | ForceImpactEnum.Left)
        {
            this.Valid = true;
            this.WorldPosition = worldPosition;
            this.Force = force;
            this.ForceImpact = forceImpact;
            this.Duration = duration;

            this.EndTime = -1;
        }

        /// <summary>
        /// this does no own handling!
        /// no stopping and caching 
        /// </summary>
        /// <param name="handle"></param>
        public bool Schedule(out VibrationImpulseHandle handle)
        {
            handle = default(VibrationImpulseHandle);

            if (!Valid)
            {
                CSDebug.LogError("VibrationImpulse is invalid!");
                return false;
            }
            else
            {
                // EndTime is set before the handle is built, so the handle is created from the
                // impulse with its end time already in place.
                this.EndTime = (this.Duration == -1) ? -1 : Time.time + this.Duration;
                handle = new VibrationImpulseHandle(this);
                VibrationImpulseModule.Schedule(handle);
                return true;
            }
        }
    }
}
