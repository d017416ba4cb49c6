/*
 * Maps Unity's runtime platform onto a smaller set of platform families and tests those families
 * against bit flags. The parameterless GetPlatform reads Application.platform and passes it to the
 * switch overload, which IsStandalonePlatform also relies on. Each PlatformFlags bit is 1 shifted
 * by the matching Platform value, so HasPlatformFlag turns a Platform into its bit with the same
 * shift.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// The platform families the game tells apart, and flags to select several of them.
    /// </summary>
    public static class PlatformHelper
    {
        /// <summary>
        /// Flag bits are derived from these numeric values in declaration order, so inserting or
        /// reordering members changes every later flag.
        /// </summary>
        public enum Platform
        {
            Editor,
            Windows,
            Mac,
            Linux,
            WSA,
            XBoxOne,
            PS4,
            Ios,
            Android,
            AndroidTV,
            WP8,
            Switch,
            Vita,
            WebGL,
            /// <summary>
            /// ANDROID is an alias with the same value, 8, as Android, not a separate platform.
            /// </summary>
            ANDROID = Android
        }

        [Flags]
        public enum PlatformFlags
        {
            None = 0,
            Editor = 1 << (int)Platform.Editor,
            Windows = 1 << (int)Platform.Windows,
            Mac = 1 << (int)Platform.Mac,
            Linux = 1 << (int)Platform.Linux,
            WSA = 1 << (int)Platform.WSA,
            XBoxOne = 1 << (int)Platform.XBoxOne,
            PS4 = 1 << (int)Platform.PS4,
            Ios = 1 << (int)Platform.Ios,
            Android = 1 << (int)Platform.Android,
            AndroidTV = 1 << (int)Platform.AndroidTV,
            WP8 = 1 << (int)Platform.WP8,
            Switch = 1 << (int)Platform.Switch,
            Vita = 1 << (int)Platform.Vita,
            WebGL = 1 << (int)Platform.WebGL,
            /// <summary>
            /// All sets every bit, including bits that no Platform maps to.
            /// </summary>
            All = ~0
        }

        public static Platform GetPlatform()
        {
            return GetPlatform(Application.platform);
        }

        public static Platform GetPlatform(RuntimePlatform runtimePlatform)
        {
            switch (runtimePlatform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxEditor:
                    return Platform.Editor;
                case RuntimePlatform.OSXPlayer:
                    return Platform.Mac;
                case RuntimePlatform.LinuxPlayer:
                    return Platform.Linux;
                case RuntimePlatform.WSAPlayerX86:
                case RuntimePlatform.WSAPlayerX64:
                case RuntimePlatform.WSAPlayerARM:
                    return Platform.WSA;
                case RuntimePlatform.XboxOne:
                    return Platform.XBoxOne;
                case RuntimePlatform.PS4:
                    return Platform.PS4;
                case RuntimePlatform.IPhonePlayer:
                    return Platform.Ios;
                case RuntimePlatform.Android:
                    // Android splits into two families by the AndroidTV detection check.
                    return AndroidDeviceTypeDetection.IsAndroidTV ? Platform.AndroidTV : Platform.Android;
                case RuntimePlatform.Switch:
                    return Platform.Switch;
                case RuntimePlatform.WebGLPlayer:
                    return Platform.WebGL;
                // WindowsPlayer and any runtime platform not listed above both land here, so
                // unlisted platforms report as Windows.
                default:
                    return Platform.Windows;
            }
        }

        public static bool HasPlatformFlag(PlatformFlags flags, Platform platform)
        {
            // Example: Platform.Android is 8, so the mask is 256, and the result is true when
            // flags has that bit, as All does.
            return (flags & (PlatformFlags)(1 << (int)platform)) != 0;
        }

        public static bool IsStandalonePlatform()
        {
            Platform platform = GetPlatform();
            // Editor counts as not standalone, even when it runs on a desktop OS.
            return platform == Platform.Windows || platform == Platform.Mac || platform == Platform.Linux;
        }
    }
}
