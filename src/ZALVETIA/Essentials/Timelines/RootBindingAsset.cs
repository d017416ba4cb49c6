/*
 * Typed clip asset for the root binding track. Each playable it creates copies the clip's value,
 * stored as an object, into a RootBindingBehaviour for the track mixer to read.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ZALVETIA.Essentials.Timelines {
    public abstract class RootBindingAsset<T> : PlayableAsset, IRootBindingAsset {
        #region Fields
        public T value;
        #endregion Fields

        #region Methods
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<RootBindingBehaviour>.Create(graph);
            playable.GetBehaviour().value = value;
            return playable;
        }
        #endregion Methods
    }
}
