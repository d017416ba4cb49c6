/*
 * Each Update sets Application.targetFrameRate and vSyncCount from static request state shared by
 * every instance: an open-request counter and a real-time deadline.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Runs the game at the idle frame rate unless high FPS is requested, either while a
    /// Begin/EndRequestHighFPS pair is open or for some seconds.
    /// </summary>
    public class FrameRateController : MonoBehaviour
    {
        [SerializeField]
        private int idleFrameRate = 30;

        [SerializeField]
        private int highFrameRate = 60;

        private static int _requests;
        private static float _highUntil;

        public static bool IsHighFPSRequested => _requests > 0 || Time.realtimeSinceStartup < _highUntil;

        public static void BeginRequestHighFPS()
        {
            _requests++;
        }

        public static void EndRequestHighFPS()
        {
            // Clamped so an unmatched End leaves the count at 0 rather than negative.
            _requests = Mathf.Max(0, _requests - 1);
        }

        public static void RequestHighFPSForSeconds(float seconds)
        {
            // Max keeps the later deadline: at t=10, asking for 5 s then 2 s still ends at 15.
            _highUntil = Mathf.Max(_highUntil, Time.realtimeSinceStartup + seconds);
        }

        private void Update()
        {
            if (IsHighFPSRequested)
            {
                // The hook overrides highFrameRate; its float is truncated, so 59.9 gives 59.
                Application.targetFrameRate = Config_Essentials.highFPSEval != null ? (int)Config_Essentials.highFPSEval() : highFrameRate;
                // The VSync value becomes the count: DontSync 0, EveryVBlank 1, EverySecondVBlank
                // 2.
                QualitySettings.vSyncCount = Config_Essentials.highVSyncEval != null ? (int)Config_Essentials.highVSyncEval() : 0;
            }
            else
            {
                Application.targetFrameRate = idleFrameRate;
                QualitySettings.vSyncCount = 0;
            }
        }
    }
}
