using System.Collections.Generic;
using RZDEVICE = ChromaSDK.ChromaAnimationAPI.Device;

namespace ZALVETIA.RazerChroma
{
    /// <summary>
    /// An effect on a layer; the layer's loop updates it into the device buffers while it is active.
    /// </summary>
    public interface IRazerChromaEffect
    {
        bool Active { get; }

        void Stop();

        void Update(double deltaTime, Dictionary<RZDEVICE, int[]> outputColorBuffers);
    }
}
