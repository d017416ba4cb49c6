namespace ZALVETIA.Essentials.Settings
{
    using UnityEngine;

    /// <summary>
    ///     <para>A persistent setting serving as a wrapper around a bool. Please define it as a static field somewhere.</para>
    /// </summary>
    public struct SavedBool
    {
        /// <summary>
        /// Null means not yet loaded. A struct copy carries its own cache, which is why one shared
        /// static field is expected.
        /// </summary>
        private bool? value;
        private readonly string name;

        //##################################################################################################################################################
        // CONSTRUCTORS

        /// <summary>
        ///     <para>Initializes a new instance of the <see cref="SavedBool" /> class.</para>
        /// </summary>
        /// <param name="name">The key under which the wrapped value will be stored.</param>
        public SavedBool(string name)
        {
            value = null;
            this.name = name;
        }

        /// <summary>
        ///     <para>Gets the wrapped value and loads it from persistent memory if not done already.</para>
        /// </summary>
        /// <param name="defaultValue">The default value used when trying to retrieve a non-existent value from persistent memory.</param>
        public bool Get(bool defaultValue)
        {
            // The editor never touches PlayerPrefs, so there Get returns defaultValue until Set is
            // called.
            if (value == null && !Application.isEditor)
            {
                // Stored as an int; any non-zero value reads back as true.
                value = PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) != 0;
            }

            return value ?? defaultValue;
        }

        /// <summary>
        ///     <para>Updates the wrapped value in memory and saves it into persistent memory right away. Should no longer be used after program quit.</para>
        /// </summary>
        public void Set(bool value)
        {
            // Writes only when the value changes. A cache that has not been loaded yet always
            // writes.
            if (this.value == null || this.value.Value != value)
            {
                this.value = value;

                if (!Application.isEditor)
                {
                    PlayerPrefs.SetInt(name, value ? 1 : 0);
                    PlayerPrefs.Save();
                }
            }
        }
    }
}
