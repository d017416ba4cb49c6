/*
 * Holds the vertex configuration container, collider prefabs and tiles to skip. It also names the
 * collider shapes: seven for a tile's bottom and ten for its top, each set ending with Full and
 * Empty.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    public class MarchingCubeTileColliderCreator : MonoBehaviour
    {
        [FormerlySerializedAs("vertexConfigurations")]
        public MarchingCubeVertexConfigurationContainer vertexConfigurationContainer;

        public MarchingCubeTileColliderPrefabs colliderPrefabs;

        public MarchingCubeTile[] ignoredTiles = null;

        public enum BottomColliderTypes
        {
            CwWall,
            CcwWall,
            InnerCorner,
            OuterCorner,
            Column,
            Full,
            Empty
        }

        public enum TopColliderTypes
        {
            Column,
            CwLShape,
            CcwLShape,
            ColumnCwLShape,
            ColumnCcwLShape,
            CwWideLShape,
            CcwWideLShape,
            Tripod,
            Full,
            Empty
        }
    }
}
