/*
 * Base for components that react to scene events. It finds the ISceneEventDispatcher components on
 * the same GameObject once during awake, and keeps HandleEvent subscribed to their SceneEvent only
 * while enabled.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
    public abstract class SceneEventListener_Base : InitializationBehaviour
    {
        private ISceneEventDispatcher[] sceneEventDispatchers;

        protected abstract void HandleEvent( string eventId, Vector3 position_WS, Transform parent = null );

        protected override System.Collections.IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            // Collected once, so dispatchers added to the GameObject later are never subscribed.
            sceneEventDispatchers = GetComponents<ISceneEventDispatcher>();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            foreach( var sceneEventDispatcher in sceneEventDispatchers )
            {
                sceneEventDispatcher.SceneEvent += HandleEvent;
            }
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            foreach( var sceneEventDispatcher in sceneEventDispatchers )
            {
                sceneEventDispatcher.SceneEvent -= HandleEvent;
            }
        }
    }
}
