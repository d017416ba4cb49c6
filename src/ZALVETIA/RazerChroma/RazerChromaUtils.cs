using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ChromaSDK;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.RazerChroma
{
    public static class RazerChromaUtils
    {

        #region Constants and Readonlys


        public static readonly string[] _2DDeviceNames = new[]
        {
            "Keyboard",
            "Keypad",
            "Mouse"
        };

        // From ChromaAnimationAPI.Device to 1D
        static readonly Dictionary<ChromaAnimationAPI.Device, ChromaAnimationAPI.Device1D> _device_Device1D_Mapping = new Dictionary<ChromaAnimationAPI.Device, ChromaAnimationAPI.Device1D>
        {
            {ChromaAnimationAPI.Device.ChromaLink, ChromaAnimationAPI.Device1D.ChromaLink},
            {ChromaAnimationAPI.Device.Headset, ChromaAnimationAPI.Device1D.Headset},
            {ChromaAnimationAPI.Device.Mousepad, ChromaAnimationAPI.Device1D.Mousepad}
        };
        // From ChromaAnimationAPI.Device to 2D

        static readonly Dictionary<ChromaAnimationAPI.Device, ChromaAnimationAPI.Device2D> _device_Device2D_Mapping = new Dictionary<ChromaAnimationAPI.Device, ChromaAnimationAPI.Device2D>
        {
            {ChromaAnimationAPI.Device.Keyboard, ChromaAnimationAPI.Device2D.Keyboard},
            {ChromaAnimationAPI.Device.Keypad, ChromaAnimationAPI.Device2D.Keypad},
            {ChromaAnimationAPI.Device.Mouse, ChromaAnimationAPI.Device2D.Mouse}
        };


        #endregion

        #region Private Members
        
        static int HIBYTE(int a) { return (((a) & 0xFF00) >> 8); } //Select the High Byte of a word.
        static int LOBYTE(int a) { return (a) & 0xff; }
        
        #endregion

        #region Members

        /// <summary>
        /// Returns the color array length for the device, or -1 when the device is in neither
        /// mapping.
        /// </summary>
        public static int GetColorArraySize(ChromaAnimationAPI.Device device)
        {
            if (_device_Device1D_Mapping.TryGetValue(device, out var device1D))
            {
                return GetColorArraySize1D(device1D);
            }

            if (_device_Device2D_Mapping.TryGetValue(device, out var device2D))
            {
                return GetColorArraySize2D(device2D);
            }

            return -1;
        }


        static int GetColorArraySize1D(ChromaAnimationAPI.Device1D device)
        {
            return ChromaAnimationAPI.GetMaxLeds(device);
        }

        /// <summary>
        /// Row-major grid size, e.g. 6 rows by 22 columns gives 132 entries.
        /// </summary>
        static int GetColorArraySize2D(ChromaAnimationAPI.Device2D device)
        {
            var maxRow = ChromaAnimationAPI.GetMaxRow(device);
            var maxColumn = ChromaAnimationAPI.GetMaxColumn(device);

            return maxRow * maxColumn;
        }

        public static void SetCustomEffect(ChromaAnimationAPI.Device device, int[] colors)
        {
            // The keyboard returns here, so the 2D mapping below never handles it.
            if (device == ChromaAnimationAPI.Device.Keyboard) // special case for keyboard
            {
                // it has to be 2D since the system decides between 2d and 1d on its own when it comes to keyboard
                ChromaAnimationAPI.SetCustomColorFlag2D(0, colors);
                ChromaAnimationAPI.SetEffectKeyboardCustom2D(0, colors);
                return;
            }

            // Only one of the two mappings can hold a given device, so only one of these calls
            // runs.
            if (_device_Device1D_Mapping.TryGetValue(device, out var device1D))
            {
                ChromaAnimationAPI.SetEffectCustom1D((int) device1D, colors);
            }

            if (_device_Device2D_Mapping.TryGetValue(device, out var device2D))
            {
                ChromaAnimationAPI.SetEffectCustom2D((int) device2D, colors);
            }
        }


        /// <summary>
        /// Since the Chroma SDK has no useful methods to decode Colorcodes which was applied with ChromaAnimationAPI.GetRGB, implement this here
        /// 
        /// GetRGB encodes the Colors like this 
        /// red = bgrAarray[0];
        /// green = bgrAarray[1];
        /// blue = bgrAarray[2];
        /// </summary>
        /// <param name="color"></param>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DecodeColor(int color, out int red, out int green, out int blue)
        {
            red = color & 0xFF;
            green = (color >> 8) & 0xFF;
            blue = (color >> 16) & 0xFF;
        }
        
        /// <summary>
        /// At each index od destination where there is a color value >= threshold (before applying red green blue when threshold > 1) that value is copied to the destination array
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="threshold">Threshold thats a valid indicator when we have to copy a value</param>
        public static void ApplyColorWithThreshold(int [] source, int[] destination, int threshold = 1)
        {
            if (source.Length != destination.Length)
            {
                CSDebug.LogWarning("Source and Destination array length differs");
            }

            // On a length mismatch, only the shared prefix is processed after the warning.
            var arrayLength = Mathf.Min(source.Length, destination.Length);
            for (var i = 0; i < arrayLength; i++)
            {
                var sourceColor = source[i];
                // With threshold 1 or less, the packed integer is compared as a whole, so any
                // nonzero color is copied. Above 1, a single channel at or above the threshold is
                // enough.
                if (threshold > 1)
                {
                    DecodeColor(sourceColor, out var red, out var green, out var blue);
                    if (red >= threshold || green >= threshold || blue >= threshold)
                    {
                        destination[i] = sourceColor;    
                    }
                }
                else if(sourceColor >= threshold)
                {
                    destination[i] = sourceColor;
                }
            }
        }

        /// <summary>
        /// Row-major index into the keyboard grid, e.g. row 2 with 22 columns and column 5 gives
        /// 49.
        /// </summary>
        static int GetKeyColorIndex(int Row, int Column)
        {
            return ChromaAnimationAPI.GetMaxColumn(ChromaAnimationAPI.Device2D.Keyboard) * Row + Column;
        }

        /// <summary>
        /// Sets color of a single key (see RZKEY enum in RzChromaSDKTypes)
        /// </summary>
        /// <param name="colors"></param>
        /// <param name="rzkey"></param>
        /// <param name="color"></param>
        public static void SetKeyColor(int[] colors, int rzkey, int color)
        {
            // The high byte of the key code is the row and the low byte is the column, e.g. 0x0203
            // gives row 2, column 3.
            var row = HIBYTE(rzkey);
            var column = LOBYTE(rzkey);
            var index = GetKeyColorIndex(row, column);
            // Out-of-range row or column values throw here, since the index is not checked.
            colors[index] = color;
        }

        public static void SetKeyColorRGB(int[] colors, int rzkey, Color32 color)
        {
            SetKeyColorRGB(colors, rzkey, color.r, color.g, color.b);
        }

        public static void SetKeyColorRGB(int[] colors, int rzkey, int red, int green, int blue)
        {
            SetKeyColor(colors, rzkey, ChromaAnimationAPI.GetRGB(red, green, blue));
        }
        #endregion
    }
}
