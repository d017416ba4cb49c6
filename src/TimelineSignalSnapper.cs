/*
 * Pauses a timeline when it fires one of the listed signal assets and leaves the playhead just
 * after the signal. It finds the PlayableDirector whose graph sent the notification, evaluates at
 * snapBackTime before the signal, pauses, and then sets time to snapBackTime after it. Without a
 * director it does the same on the origin playable and its graph.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class TimelineSignalSnapper : MonoBehaviour, INotificationReceiver
{
    [SerializeField]
    private List<SignalAsset> snapSignalAssets;
    /// <summary>
    /// Offset in seconds on each side of the signal; a signal at 2.0 is evaluated at 1.99998 and
    /// time is left at 2.00002.
    /// </summary>
    [SerializeField]
    private double snapBackTime = .00002d;

    public void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification is SignalEmitter emitter && emitter != null)
        {
            if (emitter.asset != null && snapSignalAssets.Contains(emitter.asset))
            {
                // Searches every active director for the one whose graph produced the
                // notification.
                var playableDirector = GameObject.FindObjectsOfType<PlayableDirector>().FirstOrDefault(x => x.playableGraph.Equals(origin.GetGraph()));

                if (playableDirector != null)
                {
                    playableDirector.time = emitter.time - snapBackTime;
                    playableDirector.Evaluate();
                    playableDirector.Pause();

                    // Set after Evaluate and Pause, so the playhead rests past the signal without
                    // being evaluated there.
                    playableDirector.time = emitter.time + snapBackTime;
                }
                else
                {
                    origin.Pause();
                    origin.SetTime(emitter.time - snapBackTime);
                    origin.GetGraph().Evaluate();
                    origin.SetTime(emitter.time + snapBackTime);
                }
            }
        }
    }
}
