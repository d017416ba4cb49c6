/*
 * Unity component base holding a visibility flag and overridable integer world bounds, zero-sized
 * by default.
 */
using UnityEngine;

namespace TelroDex {
    public class MarchingCubeElement : MonoBehaviour {
        [HideInInspector]
        public bool isVisible = true;
        
        public virtual BoundsInt WorldBounds {get{return default;}}
    }
}
