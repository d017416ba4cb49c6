using UnityEngine.Playables;

namespace ZALVETIA.Essentials.Timelines {
    /// <summary>
    /// Clip asset of a RootBindingTrack: its playable carries a RootBindingBehaviour with the value.
    /// </summary>
    public interface IRootBindingAsset : IPlayableAsset {
    }
}
