// Stand-in for UnityEngine.AudioSource: holds its clip and settings and its play/pause state; no audio
// output, and the playback position does not advance.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            _paused = false;
            time = 0f;
        }

        public void PlayDelayed(float delay) => Play();

        /// <summary>A paused source keeps its position and is not playing until UnPause.</summary>
        public void Pause()
        {
            if (!isPlaying)
                return;
            isPlaying = false;
            _paused = true;
        }

        public void UnPause()
        {
            if (!_paused)
                return;
            isPlaying = true;
            _paused = false;
        }

        public void Stop()
        {
            isPlaying = false;
            _paused = false;
            time = 0f;
        }
    }
}
