/*
 * Forwards sound requests to the AudioController. A request is dropped when no controller instance
 * exists or the id is null or empty. With a parent the sound is played attached to that transform,
 * otherwise at the given world position.
 */
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Audio;
using UnityEngine;

namespace TelroDex
{
    public class AudioControllerAudioEventHandler : SingletonInitializationBehaviour<AudioControllerAudioEventHandler>, IAudioEventHandler
    {
        public void Play(string id, Vector3 position_WS = default(Vector3), Transform parent = null)
        {
            if(!AudioController.DoesInstanceExist())
                return;
            
            if (!string.IsNullOrEmpty(id))
            {
                if (parent == null)
                    AudioController.Play(id, position_WS);
                else
                    AudioController.Play(id, position_WS, parent);
            }
        }
    }
}
