/*
 * Serialized layer name, animation name and loop flag, handed to the emitter base class as its
 * three signal parameters.
 */
using UnityEngine;

namespace ZALVETIA.RazerChroma
{
   public class RazerChromaPlayOnLayerSignalEmitter : ParameterizedEmitter<string,string,bool>
   {
      [SerializeField] string layerName = null;
      [SerializeField] string chromaName = null;
      [SerializeField] bool loop = false;

      protected override string Param1 => this.layerName;
      protected override string Param2 => this.chromaName;
      protected override bool Param3 => this.loop;
   }
}
