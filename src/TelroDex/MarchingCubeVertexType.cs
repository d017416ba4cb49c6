using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    /// <summary>
    /// Private material is not serialized, so it starts null each session.
    /// </summary>
    public class MarchingCubeVertexType : MonoBehaviour, IEditorCallbackReceiver
    {
        [FormerlySerializedAs("vertexConfigurations")]
        [SerializeField]
        public MarchingCubeVertexConfigurationContainer vertexConfigurationContainer;

        // this is a serialized copy of the asset data values
        [SerializeField]
        public string type;
        
        private Material material = null;
    }
}
