/*
 * Pairs an active-state snapshot with a transform snapshot of a director's timeline bindings and
 * stores or restores both together, GameObject states first.
 */
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace TelroDex
{
    public class TimelineSnapshot
    {
        private readonly GameObjectSnapshot gameObjectSnapshot = new GameObjectSnapshot();
        private readonly TransformSnapshot transformSnapshot = new TransformSnapshot();

        public void Store(PlayableDirector playableDirector)
        {
            gameObjectSnapshot.Store(playableDirector);
            transformSnapshot.Store(playableDirector);
        }

        public void Restore()
        {
            gameObjectSnapshot.Restore();
            transformSnapshot.Restore();
        }
    }
}
