using System;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
    /// <summary>
    /// This Interface offers the event <see cref="SceneEvent"/> which transmit all SceneEvents.
    /// This allows to delegate the events to, for example, the AudioEventHandler.
    /// </summary>
    public interface ISceneEventDispatcher
	{
        /// <summary>
        /// Arguments are the event id, the world-space position and an optional parent.
        /// </summary>
        event Action<string, Vector3, Transform> SceneEvent;
    }
}
