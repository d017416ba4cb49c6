/*
 * Keeps one PlayableDirector per point-of-interest state playing, chosen through a serialized
 * state-to-name mapping. Binding changes set dirty flags, which are applied at once and again in
 * LateUpdate while still set. A director is searched for among active children first, then by name
 * in the registry. On a switch, the old director is stopped and the new one is primed at time
 * zero, then played unless pausing is enabled and requested. When pauseable, a pause change plays
 * a fade-to-idle director; its stop event applies the pause value and then plays the
 * fade-from-idle director.
 */
namespace TelroDex
{
    using ZALVETIA.Essentials;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Playables;
    using UnityEngine.Serialization;

    /// <summary>
    /// A negative execution order makes Unity run this component's event functions before
    /// components at the default order.
    /// </summary>
    [DefaultExecutionOrder(-1)]
    public class PointOfInterestStateTimelinePlayer : InitializationBehaviour
    {
        [System.Serializable]
        public class PoiStateTimelineMapping
        {
            [SerializeField]
            private string _state;
            public string State => _state;

            [SerializeField]
            private string _timelineName;
            public string TimelineName => _timelineName;
        }

        /// <summary>
        /// When false, the pause binding and fade handler are never set up and a found director is
        /// always played; FormerlySerializedAs keeps values saved under the old field name.
        /// </summary>
        [SerializeField, FormerlySerializedAs("enableTimelineTransition")]
        private bool pauseable = true;

        [SerializeField]
        private List<PoiStateTimelineMapping> mapping = null;

        [Inject, SerializeField]
        private IBinding<string> poiStateBinding;
        [SerializeField]
        private string poiStateBindingName = null;

        [Inject, SerializeField]
        private IBinding<bool> pauseTimelineBinding;
        [SerializeField]
        private string pauseTimelineBindingName;

        [SerializeField]
        private PlayableDirector fadeToIdlePlayableDirector;
        [SerializeField]
        private PlayableDirector fadeFromIdlePlayableDirector;

        private PlayableDirector playableDirector;
        /// <summary>
        /// Kept apart from the director because Pause, Resume and Play are chosen from it, and
        /// PauseCurrentPlayableDirector changes it even when no director is set.
        /// </summary>
        private PlayableDirectorState playableDirectorState = PlayableDirectorState.Stopped;
        /// <summary>
        /// True from the start of a fade to idle until the fade director stops; it blocks
        /// overlapping fades.
        /// </summary>
        private bool fadingToIdle = false;

        private enum PlayableDirectorState
        {
            Stopped,
            Playing,
            Paused,
        }

        private List<PlayableDirector> childPlayableDirectors;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                base.GetService(out poiStateBinding, poiStateBindingName, false, true, true));
            
            // Collected once; directors added under this object later are found only through the
            // registry.
            childPlayableDirectors = GetComponentsInChildren<PlayableDirector>( true ).ToList();

            if( !pauseable )
                yield break;

            yield return base.GetService(out pauseTimelineBinding, pauseTimelineBindingName, false, true, true);
            
            fadeToIdlePlayableDirector.stopped += FadeToIdlePlayableDirector_Stopped;
        }

        /// <summary>
        /// Runs when the fade to idle ends: applies the pause binding's value to the current
        /// director, fades back from idle, and always clears the fading flag.
        /// </summary>
        private void FadeToIdlePlayableDirector_Stopped(PlayableDirector obj)
        {
            if (playableDirector != null)
            {
                if (pauseTimelineBinding.Data)
                {
                    PauseCurrentPlayableDirector();
                }
                else
                {
                    PlayOrResumeCurrentPlayableDirector();
                }
                fadeFromIdlePlayableDirector.Play();
            }
            fadingToIdle = false;
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            timelineDirty = HasChanged(poiStateBinding);
            pauseDirty = HasChanged(pauseTimelineBinding);
            // Directors are updated in LateUpdate (always after animation-update)
            UpdateAll();
        }

        private void UpdateAll()
        {
            if (timelineDirty)
            {
                UpdateTimeline();
            }
            // After UpdateTimeline the flag is true again only when the found director was
            // inactive, and pause handling then waits for a later pass.
            if (timelineDirty)
                return;

            if (pauseDirty)
            {
                pauseDirty = false;

                if (!pauseable)
                    return;
                // A pause change with no current director, or one arriving during a fade, is
                // consumed without effect.
                if (playableDirector != null && !fadingToIdle)
                {
                    fadingToIdle = true;
                    // A director that was never started is started and evaluated before the fade
                    // when pausing is currently off.
                    if (!pauseTimelineBinding.Data && playableDirectorState == PlayableDirectorState.Stopped)
                    {
                        // Still wasn't started when animation stops
                        PlayOrResumeCurrentPlayableDirector();
                        playableDirector.Evaluate();
                    }

                    // Both fades are reset to time zero and stopped, then the fade to idle is
                    // played and evaluated on this frame.
                    fadeToIdlePlayableDirector.time = 0;
                    fadeToIdlePlayableDirector.Stop();
                    fadeFromIdlePlayableDirector.time = 0;
                    fadeFromIdlePlayableDirector.Stop();
                    fadeToIdlePlayableDirector.Play();
                    fadeToIdlePlayableDirector.Evaluate();
                }
            }
        }
        private bool timelineDirty;
        private bool pauseDirty;

        private void UpdateTimeline()
        {
            timelineDirty = false;

            var timelineName = GetTimelineName();
            // A state with no mapping entry, or with a blank timeline name, stops and drops the
            // current director.
            if (string.IsNullOrWhiteSpace(timelineName))
            {
                if (playableDirector != null)
                {
                    playableDirector.Stop();
                    playableDirectorState = PlayableDirectorState.Stopped;
                    playableDirector = null;
                }
                return;
            }

            PlayableDirector foundDirector =
                childPlayableDirectors.FirstOrDefault(x =>
                    x.name == timelineName && x.isActiveAndEnabled);
    
            if(foundDirector == null)
            {
                foundDirector =
                    Registry<PlayableDirector>.Elements.FirstOrDefault(p =>
                        p.name == timelineName);
            }
    
            if (playableDirector != foundDirector)
            {
                if (playableDirector != null)
                {
                    playableDirector.Stop();
                    playableDirectorState = PlayableDirectorState.Stopped;
                    playableDirector = null;
                }

                playableDirector = foundDirector;
                // An inactive director is not kept: the flag stays set so that LateUpdate retries
                // the switch each frame until the director becomes active.
                if (playableDirector != null && !playableDirector.isActiveAndEnabled)
                {
                    // Try again later
                    timelineDirty = true;
                    playableDirector = null;
                    return;
                }

                // init new director
                if (playableDirector != null && playableDirectorState == PlayableDirectorState.Stopped)
                {
                    PlayOrResumeCurrentPlayableDirector();
                    playableDirector.Evaluate();
                    PauseCurrentPlayableDirector();
                }
            }
            else
            {
                playableDirector = foundDirector;
            }

            if (playableDirector == null)
            {
                CSDebug.LogError($"PlayableDirector with name {timelineName.Quoted()} not found. Did you add a PlayableDirectorRegistrar component beside the PlayableDirector?");
                return;
            }

            // With pausing enabled and requested, a newly found director stays on its paused first
            // frame.
            if ((!pauseable || !pauseTimelineBinding.Data))
            {
                PlayOrResumeCurrentPlayableDirector();
            }
        }

        void LateUpdate()
        {
            if (timelineDirty || pauseDirty)
            {
                UpdateAll();
            }
        }

        public void PauseCurrentPlayableDirector()
        {
            if (playableDirector != null)
            {
                playableDirector.Pause();
            }
            // The state becomes Paused even without a director, so the next director found is
            // resumed instead of restarted from zero.
            playableDirectorState = PlayableDirectorState.Paused;
        }

        public void PlayOrResumeCurrentPlayableDirector()
        {
            if (playableDirector != null)
            {
                switch (playableDirectorState)
                {
                    // From Stopped, the director is rewound to zero, evaluated and played with its
                    // own asset; an inactive director is toggled off and on first.
                    case PlayableDirectorState.Stopped:
                        if (!playableDirector.isActiveAndEnabled)
                        {
                           playableDirector.enabled = false;
                            playableDirector.enabled = true;
                        }
                        playableDirector.time = 0;
                        playableDirector.Evaluate();
                        playableDirector.Play(playableDirector.playableAsset);
                        playableDirectorState = PlayableDirectorState.Playing;
                        break;
                    case PlayableDirectorState.Paused:
                        playableDirector.Resume();
                        playableDirectorState = PlayableDirectorState.Playing;
                        break;
                    default:
                        break;
                }
            }
        }

        private string GetTimelineName()
        {
            if (!poiStateBinding.IsBound)
                return null;
            return mapping.FirstOrDefault(x => x.State == poiStateBinding.Data)?.TimelineName;
        }
    }
}
