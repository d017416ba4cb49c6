/*
 * Plays a configured audio event at the button's position each time it is clicked, using an audio
 * service that is optionally chosen by name and fetched during initialization.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using ZALVETIA.GameSDK.Audio;

namespace ZALVETIA.GameSDK.Audio
{
    /// <summary>
    /// Play the Audio specified by audioId on the specified AudioEventHandler when clicked.
    /// </summary>
    public class SoundButton : CSButton
    {
        [Injected] private IAudioEventHandler audioEventHandler;
        [SerializeField] private string audioEventHandlerName = "";
        [SerializeField] private string audioId = "";

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                TryGetService(out audioEventHandler, name: audioEventHandlerName));

            // If the lookup finds nothing the button is disabled; OnClicked also null-checks the
            // service.
            if (audioEventHandler == null) enabled = false;
        }

        protected override void OnClicked()
        {
            // A null parent means the sound is not attached to the button's transform.
            audioEventHandler?.Play(audioId, this.transform.position, null);
        }
    }
}
