// Stands in for Unity's UnityEngine.Screen (a 1920x1080 desktop display the host may resize) and Resolution.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Screen
    {
        private static int _width = 1920;
        private static int _height = 1080;
        private static FullScreenMode _fullScreenMode = FullScreenMode.FullScreenWindow;
        private static Action _pending;

        public static int width => _width;

        public static int height => _height;

        /// <summary>
        /// A fixed value in this stub, where Unity reports the display's own DPI.
        /// </summary>
        public static float dpi => 96f;

        public static Rect safeArea => new Rect(0f, 0f, _width, _height);

        /// <summary>
        /// Fixed in this stub, like resolutions below: neither SetSize nor SetResolution changes
        /// them, where Unity reports the real display's modes.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static bool fullScreen
        {
            get => _fullScreenMode != FullScreenMode.Windowed;
            set => _pending += () => _fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static FullScreenMode fullScreenMode
        {
            get => _fullScreenMode;
            set => _pending += () => _fullScreenMode = value;
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static float brightness { get; set; } = 1f;

        /// <summary>Takes effect at the end of the frame, as Unity documents.</summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            // preferredRefreshRate is ignored in this stub, where Unity uses it when it switches
            // the display mode.
            _pending += () =>
            {
                _width = width;
                _height = height;
                _fullScreenMode = fullscreenMode;
            };
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) => SetResolution(width, height, fullscreenMode, 0);

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, preferredRefreshRate);

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);

        internal static void ApplyPending()
        {
            Action pending = _pending;
            _pending = null;
            pending?.Invoke();
        }

        internal static void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
        }

        internal static void Reset()
        {
            _width = 1920;
            _height = 1080;
            _fullScreenMode = FullScreenMode.FullScreenWindow;
            _pending = null;
            sleepTimeout = SleepTimeout.SystemSetting;
            brightness = 1f;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }
}
