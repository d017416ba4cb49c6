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

    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }

    public enum BatteryStatus
    {
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        NotCharging = 3,
        Full = 4
    }

    public sealed class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        public static string deviceModel => "Desktop PC (Stand-in)";

        public static string deviceName => "standin-desktop";

        public static string deviceUniqueIdentifier => "5f1d3c9a2b7e4d6f8a0c1e3b5d7f9a2c4e6b8d0f";

        public static DeviceType deviceType => DeviceType.Desktop;

        public static string operatingSystem => "Linux 6.1 Ubuntu 22.04 64bit";

        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Linux;

        public static string processorType => "Intel(R) Core(TM) i7-9700 CPU @ 3.00GHz";

        public static int processorCount => 8;

        public static int processorFrequency => 3000;

        public static int systemMemorySize => 16384;

        public static string graphicsDeviceName => "NVIDIA GeForce GTX 1070";

        public static string graphicsDeviceVendor => "NVIDIA Corporation";

        public static string graphicsDeviceVersion => "Vulkan 1.3.0 [NVIDIA 535.0]";

        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Vulkan;

        public static int graphicsMemorySize => 8192;

        public static int graphicsShaderLevel => 50;

        public static bool graphicsMultiThreaded => true;

        public static int maxTextureSize => 16384;

        public static bool supportsComputeShaders => true;

        public static bool supportsInstancing => true;

        public static bool supportsVibration => false;

        public static bool supportsAccelerometer => false;

        public static bool supportsGyroscope => false;

        public static bool supportsLocationService => false;

        public static bool supportsAudio => true;

        public static float batteryLevel => -1f;

        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21
    }
}
