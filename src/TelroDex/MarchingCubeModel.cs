using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Pairs a shape geometry root with a grid; holds no logic itself.
    /// </summary>
    public class MarchingCubeModel : MonoBehaviour
    {
        public Transform shapeGeometry;
        public MarchingCubeGrid marchingCubeGrid;
    }
}
