/*
 * Scheduled vibration impulses live as handles in a static collection, each identified by a
 * process-wide increasing Id. Because handles are structs, Dispose marks only the copy it is
 * called on as invalid, so cancellation finds the stored entry by Id. GetImpulseAt removes expired
 * impulses at most once per frame and then sums force per side.
 */
using ZALVETIA.Essentials;
using System;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration
{
    public struct VibrationImpulseHandle : IDisposable
    {
        static long counter = 0;

        public bool Valid { get; private set; }
        internal long Id { get; private set; }
        internal VibrationImpulse Impulse { get; private set; }

        public VibrationImpulseHandle(VibrationImpulse impulse)
        {
            // The first handle gets Id 1, so a default handle keeps Id 0 with Valid false and its
            // Cancel does nothing.
            this.Id = ++counter;
            this.Valid = true;
            this.Impulse = impulse;
        }

        public void Cancel()
        {
            if (!Valid)
                return;
            VibrationImpulseModule.CancelImpulse(this);
        }

        public void Dispose()
        {
            if (!Valid)
                return;
            Valid = false;
        }
    }

    public static class VibrationImpulseModule
    {
        internal static void Schedule(VibrationImpulseHandle impulseHandle)
        {
            if (!impulseHandle.Valid)
                return;
            impulses.Add(impulseHandle);
        }

        internal static void CancelImpulse(VibrationImpulseHandle impulseHandle)
        {
            impulseHandle.Dispose();
            impulses.RemoveAll(x => x.Id == impulseHandle.Id, x => x.Dispose());
        }

        public static void CancelAll()
        {
            impulses.ForEach(x => x.Dispose());
            impulses.Clear();
        }

        static readonly DependencyCollection<VibrationImpulseHandle> impulses = new DependencyCollection<VibrationImpulseHandle>();
        static int lastCleanupFrameCnt = -1;
        public static bool GetImpulseAt(Vector3 position, out float impulseL, out float impulseR, out float maxDuration)
        {
            // The frame counter limits cleanup to the first query of each frame; impulses with
            // EndTime 0 or below are kept until cancelled.
            if (Time.frameCount > lastCleanupFrameCnt)
            {
                lastCleanupFrameCnt = Time.frameCount;
                impulses.RemoveAll(x => x.Impulse.EndTime > 0 && x.Impulse.EndTime < Time.time, x => x.Dispose());
            }

            impulseL = impulseR = 0;
            maxDuration = -1;
            if (impulses.Count == 0)
                return false;

            // Example: a Left impulse of 0.5 plus a Left|Right impulse of 0.3 gives 0.8 left and
            // 0.3 right.
            impulseL = impulses.Sum(x => (x.Impulse.ForceImpact.HasFlag(VibrationImpulse.ForceImpactEnum.Left)) ? x.Impulse.Force : 0);
            impulseR = impulses.Sum(x => (x.Impulse.ForceImpact.HasFlag(VibrationImpulse.ForceImpactEnum.Right)) ? x.Impulse.Force : 0);
            // maxDuration stays -1 if any impulse has RemainingTime -1, otherwise it is the
            // largest remaining time.
            if (!impulses.Any(x => x.Impulse.RemainingTime == -1))
                maxDuration = impulses.Max(x => x.Impulse.RemainingTime);

            return true;
        }
    }
}
