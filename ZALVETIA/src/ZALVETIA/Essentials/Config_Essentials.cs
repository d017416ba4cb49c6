using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Build switches of the framework and the hooks other systems plug into.
    /// </summary>
    public static class Config_Essentials
    {
        public enum VSync
        {
            DontSync,
            EveryVBlank,
            EverySecondVBlank
        }

        public static bool DebugBuild = Debug.isDebugBuild;
        public static bool DetailedProfiling = false;

        /// <summary>
        /// Each subscriber may force the hardware mouse cursor unlocked or visible.
        /// </summary>
        public static Func<bool> mouseHardwareCursorForceUnlockedEval;
        public static Func<bool> mouseHardwareCursorVisibleEval;

        public static bool MouseHardwareCursorForceUnlockedEval => AnyTrue(mouseHardwareCursorForceUnlockedEval);
        public static bool MouseHardwareCursorVisibility => AnyTrue(mouseHardwareCursorVisibleEval);

        /// <summary>
        /// Frame rate and vsync that FrameRateController applies while high FPS is requested.
        /// </summary>
        public static Func<float> highFPSEval;
        public static Func<VSync> highVSyncEval;

        private static bool AnyTrue(Func<bool> evals)
        {
            if (evals == null)
            {
                return false;
            }
            foreach (Func<bool> eval in evals.GetInvocationList())
            {
                if (eval())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
