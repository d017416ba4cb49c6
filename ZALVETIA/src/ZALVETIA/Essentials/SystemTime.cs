using System.Diagnostics;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Wall-clock seconds since the application started, unaffected by the time scale.
    /// </summary>
    public static class SystemTime
    {
        private static readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public static double timeSinceLaunch => _stopwatch.Elapsed.TotalSeconds;
    }
}
