/*
 * Holds a named serialized construction whose bytes are kept as a base64 string for serialization
 * and decoded lazily into a cached byte array. Both constructors take raw bytes and store both
 * forms. The shorter constructor sets finished and includeModifyableLevelBricks to false.
 */
using System;
using UnityEngine;

namespace TelroDex
{
    [Serializable]
    // can be used to share serialized constructions via a simple string
    public struct NamedConstruction
    {
        [SerializeField] private bool finished;
        [SerializeField] private string name;
        [SerializeField] private bool includeModifyableLevelBricks;
        [SerializeField] private string dataString;
        // serialized version of the construction (decodes the dataString from base64)
        private byte[] _data;

        public bool Valid => !string.IsNullOrWhiteSpace(name) && _data != null || !string.IsNullOrWhiteSpace(dataString);
        public bool Finished => finished;
        public string Name => name;
        public bool IncludeModifyableLevelBricks => includeModifyableLevelBricks;

        public byte[] Data
        {
            get
            {
                // Decodes on first read, and again on every read while the cached array is empty;
                // FromBase64String throws if dataString is null or not valid base64.
                if (_data == null || _data.Length == 0)
                {
                    _data = Convert.FromBase64String(dataString);
                }
                return _data;
            }
        }

        public NamedConstruction(string name, byte[] data)
        {
            this.name = name;
            this._data = data;
            // ToBase64String throws on null data, so a construction cannot be built without a byte
            // array.
            this.dataString = Convert.ToBase64String(data);
            this.finished = false;
            this.includeModifyableLevelBricks = false;
        }

        public NamedConstruction(string name, bool finished, bool includeModifyableLevelBricks, byte[] data)
        {
            this.name = name;
            this._data = data;
            this.dataString = Convert.ToBase64String(data);
            this.finished = finished;
            this.includeModifyableLevelBricks = includeModifyableLevelBricks;
        }
    }
}
