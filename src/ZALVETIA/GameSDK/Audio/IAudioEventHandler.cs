/*
 * Plays an audio event by id at a world position, optionally parented to a transform.
 */
using UnityEngine;

namespace ZALVETIA.GameSDK.Audio
{
    public interface IAudioEventHandler
    {
        void Play(string id, Vector3 position_WS = default, Transform parent = null);
    }
}
