/*
 * Controls one sound's volume and lifetime. Setup stores the ids and the AudioSource, then sets
 * volumeItem, whose setter pushes the volume to the source through ApplyVolume. While the source
 * plays, Update each frame either advances a fade-out started by Stop(float) or checks whether the
 * clip has ended, and both paths end in Stop. ApplyVolume reads the category volume from
 * AudioController on every call, so a category change reaches this source only when ApplyVolume
 * runs again.
 */
using UnityEngine;

namespace ZALVETIA.AudioToolkit
{
    /// <summary>
    /// One playing sound, made by AudioController. Its source's volume is the item volume times its
    /// category's volume. It destroys itself when stopped, or when a clip that does not loop has
    /// played to its end.
    /// </summary>
    public class AudioObject : MonoBehaviour
    {
        private AudioSource source;
        private float _volumeItem = 1f;
        private float fadeOutLength;
        private float fadeOutTime;
        private float playedTime;
        private bool stopped;

        public string audioID { get; private set; }
        public string category { get; private set; }
        public AudioChannelType channel { get; private set; }

        public float volumeItem
        {
            get => _volumeItem;
            set
            {
                _volumeItem = value;
                ApplyVolume();
            }
        }

        internal void Setup(string audioID, string category, AudioChannelType channel, float volume, AudioSource source)
        {
            this.audioID = audioID;
            this.category = category;
            this.channel = channel;
            this.source = source;
            // Assigned through the property rather than the field, so the source gets its volume
            // at once.
            volumeItem = volume;
        }

        internal void ApplyVolume()
        {
            if (source == null)
                return;
            // A fade of 2 seconds that is 0.5 seconds in gives 1 - 0.25 = 0.75. The clamp holds it
            // at 0 once the time passes the length, and a length of 0 means no fade is running.
            float fade = fadeOutLength > 0f ? Mathf.Clamp01(1f - fadeOutTime / fadeOutLength) : 1f;
            source.volume = _volumeItem * AudioController.GetCategoryVolume(category) * fade;
        }

        public void Pause()
        {
            source.Pause();
        }

        public void Unpause()
        {
            source.UnPause();
        }

        public void Stop()
        {
            // Update can call Stop again before Unity's deferred Destroy takes effect at the end
            // of the frame, so this flag turns later calls into no-ops.
            if (stopped)
                return;
            stopped = true;
            source.Stop();
            Destroy(gameObject);
        }

        /// <summary>
        /// Fades the volume to zero over fadeOutLength seconds, then stops.
        /// </summary>
        public void Stop(float fadeOutLength)
        {
            if (fadeOutLength <= 0f)
            {
                Stop();
                return;
            }
            // Calling this again restarts the fade from full volume, because the elapsed time goes
            // back to zero.
            this.fadeOutLength = fadeOutLength;
            fadeOutTime = 0f;
        }

        private void Update()
        {
            // A paused source is not playing, so a pause also freezes a running fade.
            if (source == null || !source.isPlaying)
                return;

            playedTime += Time.deltaTime;
            if (fadeOutLength > 0f)
            {
                fadeOutTime += Time.deltaTime;
                ApplyVolume();
                if (fadeOutTime >= fadeOutLength)
                    Stop();
            }
            else if (!source.loop && source.clip != null && source.time + playedTime >= source.clip.length)
            {
                Stop();
            }
        }
    }
}
