using System;

namespace ZALVETIA.Essentials
{

    /// <summary>
    ///     To store a string key/value pair.
    /// </summary>
    [Serializable]
    public class StringKeyValuePair
    {
        /// <summary>Key of this string key/value pair.</summary>
        public string key;

        /// <summary>Value of this string key/value pair.</summary>
        public string value;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public StringKeyValuePair()
        {
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="key">Key of this string key/value pair.</param>
        /// <param name="value">Value of this string key/value pair.</param>
        public StringKeyValuePair(string key, string value)
        {
            // Both strings are stored as given with no checks, so a null or empty key or value is
            // kept and callers must handle it.
            this.key = key;
            this.value = value;
        }
    }
}
