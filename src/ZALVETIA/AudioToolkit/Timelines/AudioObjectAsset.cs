/*
 * Timeline clip asset that holds the audio settings for one clip. Each time the graph asks for a
 * playable, CreatePlayable copies these fields and the Parent transform into a fresh
 * AudioObjectBehaviour, which handles spawning and pausing.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace ZALVETIA.AudioToolkit.Timelines
{
    public class AudioObjectAsset : PlayableAsset
    {
        public enum SpawnFrequency
        {
            EveryTimelineLoop,
            FirstTimelineLoop,
        }

        [Flags]
        public enum PauseEvents
        {
            None = 0,
            /// <summary>
            /// Every bit is set, so HasFlag is true for both event flags, while None makes both
            /// tests false.
            /// </summary>
            Everything = ~0,
            AssetSampledToEnd = 1 << 0,
            GraphPaused = 1 << 1,
        }

        [FormerlySerializedAs("type")] public SpawnFrequency spawnFrequency = default;
        public PauseEvents pauseEvents;
        public bool stopAudioWhenTimelineEnds = false;
        public string audioClipName= default;
        
        /// <summary>
        /// AudioObjectTrack fills this from its binding. It is read only in CreatePlayable, so a
        /// later change reaches only behaviours built after it.
        /// </summary>
        public Transform Parent { get; internal set; }
        

        override public Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            ScriptPlayable<AudioObjectBehaviour> handle = ScriptPlayable<AudioObjectBehaviour>.Create(graph);

            AudioObjectBehaviour behaviour = handle.GetBehaviour();

            behaviour.audioClipName = audioClipName;
            behaviour.spawnFrequency = spawnFrequency;
            behaviour.stopAudioWhenTimelineEnds = stopAudioWhenTimelineEnds;
            behaviour.pauseEvents = pauseEvents;
            behaviour.parent = Parent;

            return handle;
        }

    }
}
