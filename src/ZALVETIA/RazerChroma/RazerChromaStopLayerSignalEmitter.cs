/*
 * Emits a signal whose two parameters are the serialized layer name and chroma name.
 */
using UnityEngine;

namespace ZALVETIA.RazerChroma
{
    public class RazerChromaStopLayerSignalEmitter : ParameterizedEmitter<string, string>
    {
        protected override string Param1 => layerName;
        protected override string Param2 => chromaName;

        [SerializeField] string layerName;
        [SerializeField] string chromaName;
    }
}
