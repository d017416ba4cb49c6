using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using ZALVETIA.GameSDK.Audio;

namespace ZALVETIA.GameSDK.Audio
{
    /// <summary>
    /// Listens to scene events and triggers audio events.
    /// Events will be played in the position they have been triggered in.
    /// </summary>
    public class AudioEventDelegator : SceneEventListener_Base
    {
        [SerializeField] private List<string> ignoreEvents = new List<string>();
        
        [SerializeField] private bool attachAsChild = false;

        [Injected] private IAudioEventHandler audioEventHandler;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out audioEventHandler)
            );
        }

        /// <summary>
        /// Blank ids and ignored ids are dropped. An explicit parent wins over attachAsChild.
        /// </summary>
        protected override void HandleEvent(string eventId, Vector3 position_WS = default, Transform parent = null)
        {
            if (string.IsNullOrWhiteSpace(eventId) || ignoreEvents.Contains(eventId)) return;
            audioEventHandler.Play(eventId, position_WS, parent != null ? parent : attachAsChild ? transform : null);
        }
    }
}
