/*
 * Saves and restores the local position, rotation and scale of every transform under each Animator
 * bound to a director's timeline. Store clears earlier states and walks all output tracks. Restore
 * reapplies the saved values and skips transforms destroyed since.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace TelroDex
{
    public class TransformSnapshot
    {
        private struct State
        {
            public Transform transform;
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
        }

        private readonly List<State> states = new List<State>();
        /// <summary>
        /// A reused buffer for GetComponentsInChildren, so each Animator does not need a fresh
        /// array.
        /// </summary>
        private readonly List<Transform> temporaryTransforms = new List<Transform>();

        public void Store(PlayableDirector playableDirector)
        {
            states.Clear();

            TimelineAsset timelineAsset = (TimelineAsset)playableDirector.playableAsset;
            foreach (TrackAsset playableTrack in timelineAsset.GetOutputTracks())
            {
                foreach (PlayableBinding playableBinding in playableTrack.outputs)
                {
                    Animator animator = playableDirector.GetGenericBinding(playableBinding.sourceObject) as Animator;
                    if (animator != null)
                    {
                        temporaryTransforms.Clear();
                        // Passing true includes inactive children. The result also contains the
                        // Animator's own transform, so the Animator's root is restored too.
                        animator.transform.GetComponentsInChildren(true, temporaryTransforms);
                        foreach (Transform transform in temporaryTransforms)
                        {
                            // The director's own transform is left out. A transform under two
                            // bound Animators is stored twice, and restoring both entries gives
                            // the same pose.
                            if (transform.gameObject != playableDirector.gameObject)
                            {
                                State state = new State { transform = transform, position = transform.localPosition, rotation = transform.localRotation, scale = transform.localScale };
                                states.Add(state);
                            }
                        }
                    }
                }
            }
        }

        public void Restore()
        {
            foreach (State state in states)
            {
                Transform transform = state.transform;
                if (transform != null)
                {
                    transform.localPosition = state.position;
                    transform.localRotation = state.rotation;
                    transform.localScale = state.scale;
                }
            }
        }
    }
}
