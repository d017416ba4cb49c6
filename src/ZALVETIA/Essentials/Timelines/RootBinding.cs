/*
 * Defines a timeline track that, in play mode only, passes a single clip value to the bound object
 * each frame. Each clip's playable carries an untyped value. The track's mixer hands the value of
 * its first input with positive weight, or null if there is none, to the bound object when that
 * object implements IRootBinding.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ZALVETIA.Essentials.Timelines {
    public class RootBindingBehaviour : PlayableBehaviour {
        #region Fields
        public object value;
        #endregion Fields
    }

    public class RootBindingBehaviourMixer : PlayableBehaviour {
        #region Methods
        public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
            if (!Application.isPlaying)
                return;
            var bindingListener = playerData as IRootBinding;
            if (bindingListener == null)
                return;
            var count = playable.GetInputCount();
            object data = null;
            // Values are not blended: the first input with positive weight wins, and overlapping
            // later clips are ignored.
            for (var i = 0; i < count; ++i) {
                var inputWeight = playable.GetInputWeight(i);
                if (inputWeight <= 0f)
                    continue;
                // The cast expects every input to be a RootBindingBehaviour playable, as
                // RootBindingAsset.CreatePlayable produces.
                var inputPlayable = (ScriptPlayable<RootBindingBehaviour>)playable.GetInput(i);
                data = inputPlayable.GetBehaviour().value;
                break;
            }
            // This also runs when no clip is active, so the listener receives null between clips.
            bindingListener.SetData(data);
        }
        #endregion Methods
    }

    [TrackClipType(typeof(IRootBindingAsset))]
    [TrackBindingType(typeof(Component))]
    public class RootBindingTrack : TrackAsset {
        #region Methods
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
            return ScriptPlayable<RootBindingBehaviourMixer>.Create(graph, inputCount);
        }
        #endregion Methods
    }
}
