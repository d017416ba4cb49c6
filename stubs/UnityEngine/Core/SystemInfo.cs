// Stands in for Unity's UnityEngine.SystemInfo: fixed, plausible values of a Linux desktop.
namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    /// <summary>
    /// Every member returns a fixed value; Unity reports the running device.
    /// </summary>
    public sealed class SystemInfo
    {
        public static string deviceModel => "Desktop PC (Stand-in)";

        public static string deviceName => "standin-desktop";

        public static string deviceUniqueIdentifier => "5f1d3c9a2b7e4d6f8a0c1e3b5d7f9a2c4e6b8d0f";

        public static string operatingSystem => "Linux 6.1 Ubuntu 22.04 64bit";

        public static int systemMemorySize => 16384;

        public static bool supportsVibration => false;
    }
}

namespace UnityEngine.Rendering
{
}
