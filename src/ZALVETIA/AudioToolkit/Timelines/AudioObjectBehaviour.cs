/*
 * Plays the named clip through AudioController when the timeline clip starts and keeps the result
 * in a PoolableReference. Timeline callbacks then pause, unpause or stop that sound. A pause at
 * zero weight marks a finished pass through the clip, and for EveryTimelineLoop ProcessFrame then
 * allows one new spawn.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Playables;

namespace ZALVETIA.AudioToolkit.Timelines
{
    public class AudioObjectBehaviour : PlayableBehaviour
    {
        public string audioClipName;
        public AudioObjectAsset.SpawnFrequency spawnFrequency;
        public AudioObjectAsset.PauseEvents pauseEvents;
        public bool stopAudioWhenTimelineEnds;
        public Transform parent;

        /// <summary>
        /// Limits each pass to one spawn. It is reset only by ProcessFrame after a loop or by
        /// OnPlayableDestroy.
        /// </summary>
        bool spawned = false;

        PoolableReference<AudioObject> audioObject;

        /// <summary>
        /// Set when a spawned clip ends at zero weight, and used by the next ProcessFrame.
        /// </summary>
        bool looped = false;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (spawnFrequency == AudioObjectAsset.SpawnFrequency.EveryTimelineLoop && looped)
            {
                looped = false;
                spawned = false;

                CheckSpawn();
            }
        }

        void CheckSpawn()
        {
            // spawned is set before the play-mode check, so outside play mode nothing plays and no
            // retry follows until the flags are reset.
            if (spawned) return;
            spawned = true;
            if (!Application.isPlaying) return;
            
            // Spawn new sound object
            if (audioObject == null)
                audioObject = new PoolableReference<AudioObject>();

            audioObject.Set(AudioController.Play(audioClipName, parent));
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            base.OnBehaviourPlay(playable, info);

            CheckSpawn();

            AudioObject ao = audioObject?.Get();
            if (ao != null) ao.Unpause();
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            base.OnBehaviourPause(playable, info);

            bool pausing = false;
            // Zero weight means the clip finished or the playhead left it, so only
            // AssetSampledToEnd applies. Any other pause counts as GraphPaused. For example, with
            // only GraphPaused set, reaching the clip's end leaves the sound running.
            if (info.weight == 0f)
            {
                if (spawned) looped = true;

                if (pauseEvents.HasFlag(AudioObjectAsset.PauseEvents.AssetSampledToEnd))
                    pausing = true;
            }
            else
            {
                if (pauseEvents.HasFlag(AudioObjectAsset.PauseEvents.GraphPaused))
                    pausing = true;
            }

            if (!pausing) return;

            AudioObject ao = audioObject?.Get();
            if (ao != null) ao.Pause();
        }

        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            base.OnPlayableDestroy(playable);

            // Clearing the flags lets a rebuilt graph spawn again. The sound keeps playing unless
            // stopAudioWhenTimelineEnds is set.
            looped = false;
            spawned = false;

            if (!stopAudioWhenTimelineEnds)
            {
                return;
            }

            AudioObject ao = audioObject?.Get();
            if (ao != null) 
                ao.Stop();
        }
    }
}
