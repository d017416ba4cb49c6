/*
 * Plays an asset on a director starting at time zero and evaluates it at once. Unless
 * resetOnStopped is false, it first snapshots the timeline's bound objects and restores them on
 * the next stop, unsubscribing after that single stop.
 */
using UnityEngine.Playables;

namespace TelroDex
{
    public class ResettingPlayableDirector
    {
        private readonly TimelineSnapshot timelineSnapshot = new TimelineSnapshot();

        public void Play(PlayableDirector playableDirector, PlayableAsset playableAsset, bool resetOnStopped = true)
        {
            if (resetOnStopped)
            {
                timelineSnapshot.Store(playableDirector);
                playableDirector.stopped += OnStopped;
            }

            playableDirector.Play(playableAsset);
            playableDirector.time = 0;
            playableDirector.Evaluate();
        }

        private void OnStopped(PlayableDirector playableDirector)
        {
            playableDirector.stopped -= OnStopped;
            timelineSnapshot.Restore();
        }
    }
}
