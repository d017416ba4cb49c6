/*
 * Stores pairs in a list that Unity serializes. Every read, write and ContainsKey runs a linear
 * search with ==, so the cost grows with the number of entries. If the list ever holds a key
 * twice, the first entry is the one read and updated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// String-to-string table kept as a serializable list of pairs. Reading a missing key gives
    /// null; setting one adds it.
    /// </summary>
    [Serializable]
    public class SerializableStringDictionary
    {
        /// <summary>
        /// The field is private, so SerializeField is what lets Unity save and load the list.
        /// </summary>
        [SerializeField]
        private List<StringKeyValuePair> _entries = new List<StringKeyValuePair>();

        public string this[string key]
        {
            get
            {
                // The bool result is ignored here: a missing key leaves value null.
                TryGetString(key, out string value);
                return value;
            }
            set
            {
                // The found entry is checked for null and then changed in place, which relies on
                // list items being references.
                StringKeyValuePair entry = _entries.Find(x => x.key == key);
                if (entry == null)
                {
                    _entries.Add(new StringKeyValuePair(key, value));
                }
                else
                {
                    entry.value = value;
                }
            }
        }

        public bool ContainsKey(string key)
        {
            return _entries.Exists(x => x.key == key);
        }

        public bool TryGetString(string key, out string value)
        {
            StringKeyValuePair entry = _entries.Find(x => x.key == key);
            value = entry?.value;
            return entry != null;
        }
    }
}
