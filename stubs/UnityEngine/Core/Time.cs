// Stands in for Unity's UnityEngine.Time: frame and fixed-step clocks that the host advances by a set
// frame time (deterministic: realtimeSinceStartup is the sum of unscaled frame times).
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;
        internal static double _unscaledTime;
        internal static double _fixedTime;
        internal static double _fixedUnscaledTime;
        internal static double _levelLoadTime;
        internal static float _deltaTime;
        internal static float _unscaledDeltaTime;
        internal static bool _inFixedStep;
        private static int _fixedStepsLeft;
        private static float _fixedDeltaTime = 0.02f;

        /// <summary>The host's frame time in seconds (unscaled).</summary>
        internal static float FrameTime = 1f / 60f;

        public static float time => (float)(_inFixedStep ? _fixedTime : _time);

        public static float deltaTime => _inFixedStep ? _fixedDeltaTime : _deltaTime;

        public static float unscaledTime => (float)_unscaledTime;

        public static float unscaledDeltaTime => _inFixedStep ? _fixedDeltaTime : _unscaledDeltaTime;

        public static float fixedTime => (float)_fixedTime;

        public static float fixedDeltaTime
        {
            get => _fixedDeltaTime;
            set => _fixedDeltaTime = Mathf.Max(value, 0.0001f);
        }

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; internal set; }

        /// <summary>
        /// Unity's realtimeSinceStartup follows the wall clock and moves within a frame; here it
        /// changes only when BeginFrame adds the frame time.
        /// </summary>
        public static float realtimeSinceStartup => (float)_unscaledTime;

        public static double realtimeSinceStartupAsDouble => _unscaledTime;

        public static float timeSinceLevelLoad => (float)(_time - _levelLoadTime);

        public static int captureFramerate { get; set; }

        internal static void BeginFrame()
        {
            frameCount++;
            float unscaled = captureFramerate > 0 ? 1f / captureFramerate : FrameTime;
            _unscaledDeltaTime = unscaled;
            _unscaledTime += unscaled;
            _deltaTime = Mathf.Min(unscaled, maximumDeltaTime) * timeScale;
            _time += _deltaTime;
            double behind = _time - _fixedTime;
            _fixedStepsLeft = (int)System.Math.Floor(behind / _fixedDeltaTime + 1e-6);
            int cap = Mathf.CeilToInt(maximumDeltaTime / _fixedDeltaTime);
            if (_fixedStepsLeft > cap)
            {
                _fixedTime = _time - cap * (double)_fixedDeltaTime;
                _fixedStepsLeft = cap;
            }
        }

        /// <summary>Starts the next fixed step of this frame, if the clock needs one.</summary>
        internal static bool BeginFixedStep()
        {
            if (_fixedStepsLeft <= 0)
            {
                return false;
            }
            _fixedStepsLeft--;
            _fixedTime += _fixedDeltaTime;
            _fixedUnscaledTime += _fixedDeltaTime;
            _inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() => _inFixedStep = false;

        internal static void Reset()
        {
            _time = _unscaledTime = _fixedTime = _fixedUnscaledTime = _levelLoadTime = 0;
            _deltaTime = _unscaledDeltaTime = 0f;
            _inFixedStep = false;
            _fixedStepsLeft = 0;
            _fixedDeltaTime = 0.02f;
            FrameTime = 1f / 60f;
            maximumDeltaTime = 1f / 3f;
            timeScale = 1f;
            frameCount = 0;
            captureFramerate = 0;
        }
    }
}
