// Stand-in for the Razer Chroma SDK's Unity plugin (namespace ChromaSDK): ChromaAnimationAPI, the managed
// face of the native Chroma editor library and the Razer Chroma SDK service. This machine has no Razer
// Chroma SDK installed: InitSDK answers RZRESULT_DLL_NOT_FOUND, no animation loads and effects reach no
// device. The device sizes, the colour packing and the keyboard key lookup work as documented.
using System;
using UnityEngine;

namespace ChromaSDK
{
    public struct APPINFOTYPE
    {
        public string Title;
        public string Description;
        public string Author_Name;
        public string Author_Contact;
        public uint SupportedDevice;
        public uint Category;
    }

    public static class ChromaAnimationAPI
    {
        public enum Device { ChromaLink, Headset, Keyboard, Keypad, Mouse, Mousepad }
        public enum Device1D { ChromaLink, Headset, Mousepad }
        public enum Device2D { Keyboard, Keypad, Mouse }

        public static string _sStreamingAssetPath;

        public static int SetLogDelegate(IntPtr fp) => 0;
        public static int InitSDK(ref APPINFOTYPE appInfo) => RazerErrors.RZRESULT_DLL_NOT_FOUND;
        public static bool CoreStreamSupportsStreaming() => false;
        public static void StopAll() { }
        public static void CloseAll() { }
        public static void UninitAPI() { }
        public static int Uninit() => RazerErrors.RZRESULT_DLL_NOT_FOUND;

        /// <summary>
        /// The id of the loaded .chroma file; -1 as no animation can be loaded here.
        /// </summary>
        public static int GetAnimation(string path) => -1;
        public static int GetFrameCount(int animationId) => -1;
        public static int GetFrame(int animationId, int frameIndex, out float duration, int[] colors, int length)
        {
            duration = 0;
            return -1;
        }

        public static int GetMaxLeds(Device1D device) => device == Device1D.Mousepad ? 15 : 5;

        public static int GetMaxRow(Device2D device)
        {
            switch (device)
            {
                case Device2D.Keyboard: return 6;
                case Device2D.Keypad: return 4;
                default: return 9;
            }
        }

        public static int GetMaxColumn(Device2D device)
        {
            switch (device)
            {
                case Device2D.Keyboard: return 22;
                case Device2D.Keypad: return 5;
                default: return 7;
            }
        }

        /// <summary>
        /// Packs a colour as 0x00BBGGRR.
        /// </summary>
        public static int GetRGB(int red, int green, int blue) => (blue & 0xFF) << 16 | (green & 0xFF) << 8 | red & 0xFF;

        public static int SetCustomColorFlag2D(int device, int[] colors) => RazerErrors.RZRESULT_DLL_NOT_FOUND;
        public static int SetEffectKeyboardCustom2D(int device, int[] colors) => RazerErrors.RZRESULT_DLL_NOT_FOUND;
        public static int SetEffectCustom1D(int device, int[] colors) => RazerErrors.RZRESULT_DLL_NOT_FOUND;
        public static int SetEffectCustom2D(int device, int[] colors) => RazerErrors.RZRESULT_DLL_NOT_FOUND;

        private static readonly string[] _letterRows = { "QWERTYUIOP", "ASDFGHJKL", "ZXCVBNM" };

        /// <summary>
        /// The RZKEY (row in the high byte, column in the low byte) of a Unity key: Escape, Space,
        /// the digit row and the letters; RZKEY_INVALID for the rest.
        /// </summary>
        public static int GetKeyboardRazerKey(KeyCode key)
        {
            if (key == KeyCode.Escape)
                return 0x0001;
            if (key == KeyCode.Space)
                return 0x0507;
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
                return 0x0100 | (key == KeyCode.Alpha0 ? 11 : key - KeyCode.Alpha1 + 2);
            for (var row = 0; row < _letterRows.Length; row++)
            {
                var column = _letterRows[row].IndexOf(key.ToString());
                if (key >= KeyCode.A && key <= KeyCode.Z && column >= 0)
                    return (row + 2) << 8 | column + (row == 2 ? 3 : 2);
            }
            return (int)Keyboard.RZKEY.RZKEY_INVALID;
        }
    }
}
