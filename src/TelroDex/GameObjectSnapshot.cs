/*
 * Records the active flag of each GameObject bound to the output tracks of a director's timeline
 * and later puts those flags back. Store replaces any earlier record. Restore can be called
 * repeatedly and skips objects destroyed since.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace TelroDex
{
    public class GameObjectSnapshot
    {
        public struct State
        {
            public GameObject gameObject;
            public bool isActive;
        }

        private readonly List<State> states = new();

        public void Store(PlayableDirector playableDirector)
        {
            states.Clear();

            // Store assumes the director currently holds a TimelineAsset, and the cast fails for
            // any other playable asset.
            TimelineAsset timelineAsset = (TimelineAsset)playableDirector.playableAsset;
            foreach (TrackAsset playableTrack in timelineAsset.GetOutputTracks())
            {
                foreach (PlayableBinding playableBinding in playableTrack.outputs)
                {
                    GameObject gameObject = playableDirector.GetGenericBinding(playableBinding.sourceObject) as GameObject;
                    // Bindings that are not GameObjects, such as Animators, give null and are
                    // skipped, as is the director's own GameObject.
                    if ((gameObject != null) && (gameObject != playableDirector.gameObject))
                    {
                        State state = new() { gameObject = gameObject, isActive = gameObject.activeSelf };
                        states.Add(state);
                    }
                }
            }
        }

        public void Restore()
        {
            foreach (State state in states)
            {
                GameObject gameObject = state.gameObject;
                if (gameObject != null)
                {
                    gameObject.SetActive(state.isActive);
                }
            }
        }
    }
}
