namespace ZALVETIA.Essentials.Settings
{
    using UnityEngine;

    /// <summary>
    ///     <para>A persistent setting serving as a wrapper around a string. Please define it as a static field somewhere.</para>
    /// </summary>
    public struct SavedString
    {
        /// <summary>
        /// Null means not yet loaded. A struct copy keeps its own cache, hence the single static
        /// field.
        /// </summary>
        private string value;
        private readonly string name;

        //##################################################################################################################################################
        // CONSTRUCTORS

        /// <summary>
        ///     <para>Initializes a new instance of the <see cref="SavedString" /> class.</para>
        /// </summary>
        /// <param name="name">The key under which the wrapped value will be stored.</param>
        public SavedString(string name)
        {
            value = null;
            this.name = name;
        }

        /// <summary>
        ///     <para>Gets the wrapped value and loads it from persistent memory if not done already.</para>
        /// </summary>
        /// <param name="defaultValue">The default value used when trying to retrieve a non-existent value from persistent memory.</param>
        public string Get(string defaultValue)
        {
            if (value == null && !Application.isEditor)
            {
                // A null default is replaced by an empty string, so a missing key loads "" rather
                // than null.
                value = PlayerPrefs.GetString(name, defaultValue ?? "");
            }

            return value ?? defaultValue ?? "";
        }

        /// <summary>
        ///     <para>Updates the wrapped value in memory and saves it into persistent memory right away. Should no longer be used after program quit.</para>
        /// </summary>
        public void Set(string value)
        {
            if (this.value != value)
            {
                // A null argument is stored and saved as an empty string.
                this.value = value ?? "";

                // The editor skips PlayerPrefs and keeps the value in memory only. Outside it,
                // every change is flushed to disk at once by Save.
                if (!Application.isEditor)
                {
                    PlayerPrefs.SetString(name, this.value);
                    PlayerPrefs.Save();
                }
            }
        }
    }
}
