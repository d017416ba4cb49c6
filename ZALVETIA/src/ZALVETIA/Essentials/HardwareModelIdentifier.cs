/*
 * Caches the device identifier from SystemInfo when it is first read. The value "n/a" is turned
 * into an empty string.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class HardwareModelIdentifier
    {
        private static bool   _initialized;
        private static string _identifier;

        public static string Identifier
        {
            get
            {
                // The flag, not a null check, records that the value was computed, so an empty
                // result is also cached.
                if (!_initialized)
                {
                    _identifier = GetIdentifier();
                    _initialized = true;
                }

                return _identifier;
            }
        }

        private static string GetIdentifier()
        {
            if (SystemInfo.deviceUniqueIdentifier == "n/a")
                return "";

            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
