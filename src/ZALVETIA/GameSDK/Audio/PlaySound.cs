using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using ZALVETIA.GameSDK.Audio;

namespace ZALVETIA.GameSDK.Audio
{
    /// <summary>
    /// Play the Audio specified by audioId on the specified AudioEventHandler at OnEnable.
    /// if isParented is true GameObject is set as a child of this game object.
    /// </summary>
    public class PlaySound : InitializationBehaviour
    {
        [Injected] private IAudioEventHandler audioEventHandler;
        [SerializeField] private string audioEventHandlerName = "";
        [SerializeField] private string audioId = "";

        [SerializeField] private bool isParented;
        [SerializeField] private bool playOnEnable = true;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                TryGetService(out audioEventHandler, name: audioEventHandlerName));

            // With no handler found, this disables itself, so it does not play on enable.
            if (audioEventHandler == null) enabled = false;
        }
        
        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            if (playOnEnable)
            {
                Play();
            }
        }
        
        public void Play()
        {
            // With isParented set, the sound is attached under this transform; otherwise it plays
            // at the current position only.
            audioEventHandler?.Play(audioId, transform.position, isParented ? transform:null);
        }
    }
}
