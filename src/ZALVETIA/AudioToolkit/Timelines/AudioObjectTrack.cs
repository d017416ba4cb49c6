/*
 * Timeline track for AudioObjectAsset clips. It hands its bound scene Transform to each clip as
 * the parent for its spawned audio.
 */
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ZALVETIA.AudioToolkit.Timelines
{
    [TrackClipType(typeof(AudioObjectAsset))]
    [TrackBindingType(typeof(UnityEngine.Transform))]
    public class AudioObjectTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, UnityEngine.GameObject go, int inputCount)
        {
            // Obtain our binding, the transform in the scene
            var director = go.GetComponent<PlayableDirector>();
            // Clips receive the binding here, before base.CreateTrackMixer, so it is in place when
            // their playables are created. A binding that is not a Transform leaves Parent null.
            UnityEngine.Object binding = director.GetGenericBinding(this);

            // And set it to the asset
            var clips = GetClips();
            foreach (TimelineClip clip in clips)
            {
                AudioObjectAsset audioObjectAsset = clip.asset as AudioObjectAsset;
                if (audioObjectAsset != null)
                {
                    audioObjectAsset.Parent = binding as UnityEngine.Transform;
                }
            }


            return base.CreateTrackMixer(graph, go, inputCount);
        }
    }
}
