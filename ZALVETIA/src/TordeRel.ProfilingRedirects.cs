using System.Diagnostics;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Structure extending TordeRel's use of profiling in regards to their profiling method wrappers.
/// Sets up an easy to use scoped structure for profiling.
/// </summary>
public static class TordeRelProfiling {
    /// <summary>
    /// Records no profiler sample; Dispose only sets a flag, so calling it more than once has no
    /// further effect.
    /// </summary>
    public struct EndProfileOnDispose : System.IDisposable {
        // Ensure we can tell if we've already disposed (after all, who knows if any other code might call `Dispose` on us elsewhere)
        private bool _isDiposed;

        /// <summary>
        /// Called at the end of the "scope" of this item
        /// </summary>
        public void Dispose() {
            if (!_isDiposed) {
                _isDiposed = true;
            }
        }
    }

    public struct LogTimeOnDispose : System.IDisposable {
        public Stopwatch watch;
        public string logPattern;

        /// <summary>
        /// Called at the "start" of the "scope" of use for this item.
        /// </summary>
        /// <param name="logPattern">C# string.Format pattern used for logging (i.e., "My Profile Time {0}" </param>
        public void Start(string logPattern = "{0}") {
            // Guarantees a {0} slot for the elapsed milliseconds, so "Load" becomes "Load {0}".
            if (!logPattern.Contains("{0}")) {
                logPattern += " {0}";
            }

            // The pattern is stored before the running check, so a second Start changes the log
            // text but keeps the current timing.
            this.logPattern = logPattern;

            if (watch != null && watch.IsRunning) {
                UnityEngine.Debug.LogWarning("Stopwatch already running!");
                return;
            }

            Reset();
            watch.Start();
        }

        public void Reset() {
            // The Stopwatch is created lazily, so a default instance has none until Start or Reset
            // runs.
            if (watch == null) {
                watch = new Stopwatch();
            } else {
                watch.Reset();
            }
        }

        /// <summary>
        /// Stops tracking profile time and logs it
        /// </summary>
        public void Stop() {
            if (!watch.IsRunning) {
                UnityEngine.Debug.LogWarning("Watch was not running!");
                return;
            }

            watch.Stop();

            // ElapsedMilliseconds is a whole number, so blocks under one millisecond log 0.
            UnityEngine.Debug.Log(string.Format(logPattern, watch.ElapsedMilliseconds));
        }

        /// <summary>
        /// Called at the "end" of the "scope" of use for this item.
        /// Use it as such:
        /// 
        /// using(TordeRelProfiling.MeasureTime()) {
        ///    // your profile stuff here
        /// }
        /// 
        /// </summary>
        public void Dispose() {
            // This skips the warning Stop would log, so an explicit Stop followed by Dispose logs
            // only once.
            if (!watch.IsRunning) {
                return;
            }

            Stop();
        }
    }



    /// <summary>
    /// Returns an empty profiling scope (no sample is recorded).
    /// </summary>
    /// <param name="profilerName">Profiler name (used when viewing profiles in the Unity Editor)</param>
    /// <returns></returns>
    public static EndProfileOnDispose Profile(string profilerName = null) {
        return new EndProfileOnDispose();
    }

    /// <summary>
    /// Returns an empty profiling scope (no sample is recorded). See: https://docs.unity3d.com/ScriptReference/Profiling.CustomSampler.Create.html
    /// </summary>
    /// <param name="profilerName">Profiler name (used when viewing profiles in the Unity Editor)</param>
    /// <param name="target">Target (helps the Unity Profiler tell which object this profile was created for)</param>
    /// <returns></returns>
    public static EndProfileOnDispose Profile(string profilerName, Object target) {
        return new EndProfileOnDispose();
    }

    /// <summary>
    /// Starts (and stops, via Dispose) the tracking of method performance (Outputs the result using `UnityEngine.Debug.Log`).
    /// 
    /// Use it as such:
    /// 
    /// using(TordeRelProfiling.MeasureTime()) {
    ///    // your profile stuff here
    /// }
    /// 
    /// </summary>
    public static LogTimeOnDispose MeasureTime(string logPattern = "{0}") {
        // Stopwatch is a reference type, so the returned copy shares it and disposing that copy
        // stops the timing started here.
        LogTimeOnDispose profileTime = new LogTimeOnDispose();
        profileTime.Start(logPattern);

        return profileTime;
    }
}
