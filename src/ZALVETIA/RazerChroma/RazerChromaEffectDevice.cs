using System.IO;
using ChromaSDK;
using RZDEVICE = ChromaSDK.ChromaAnimationAPI.Device;

namespace ZALVETIA.RazerChroma
{
    /// <summary>
    /// One device's share of an animation: the animation loaded from "<name>_<Device>.chroma" in
    /// the streaming assets, the frame it shows and the time left on that frame.
    /// </summary>
    public class RazerChromaEffectDevice
    {
        public RZDEVICE Device { get; private set; }
        public int Id { get; private set; } = -1;
        public int FrameCnt { get; private set; }
        public int[] ColorBuffer { get; private set; }

        public int CurrentFrameIdx { get; set; }
        public bool Started { get; set; }
        public bool Ended { get; set; }
        public double RemainingTimeInCurrentFrame { get; set; }

        public RazerChromaEffectDevice(RZDEVICE device)
        {
            Device = device;
            ColorBuffer = new int[RazerChromaUtils.GetColorArraySize(device)];
        }

        /// <summary>
        /// Loads the device's animation and rewinds it; a device without one is ended at once.
        /// </summary>
        public void Init(string chromaBaseName)
        {
            Id = ChromaAnimationAPI.GetAnimation(Path.Combine(ChromaAnimationAPI._sStreamingAssetPath ?? "", $"{chromaBaseName}_{Device}.chroma"));
            FrameCnt = Id < 0 ? 0 : ChromaAnimationAPI.GetFrameCount(Id);
            CurrentFrameIdx = 0;
            Started = false;
            Ended = FrameCnt <= 0;
            RemainingTimeInCurrentFrame = 0;
        }
    }
}
