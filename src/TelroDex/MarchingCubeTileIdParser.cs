/*
 * Component holding only a vertex configuration container; data saved under the field's former
 * name still loads.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    public class MarchingCubeTileIdParser : MonoBehaviour
    {
        [SerializeField]
        [FormerlySerializedAs("vertexConfigurations")]
        public MarchingCubeVertexConfigurationContainer vertexConfigurationContainer;
    }
}
