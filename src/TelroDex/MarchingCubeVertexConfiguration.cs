/*
 * One serialized vertex kind, linking its display name, the parse name found in tile names and the
 * internal type, together with fallback types, a display color and a transparency flag.
 */
using UnityEngine;

namespace TelroDex
{
    [System.Serializable]
    public class MarchingCubeVertexConfiguration
    {
        [SerializeField]
        [Tooltip("Human readable display name.")]
        public string name;
        [SerializeField]
        [Tooltip("Short name used to parse the tile vertex types from the tile's name.")]
        public string parseName;
        [SerializeField]
        [Tooltip("Internal vertex type.")]
        public string type;
        [SerializeField] 
        public string[] fallbackTypes;
        [SerializeField]
        public Color color;
        [SerializeField]
        public bool isTransparent = false;
    }
}
