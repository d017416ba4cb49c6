/*
 * Shows or hides content by toggling the direct children of this object, driven by subclasses
 * through SetVisible. A change can first wait for listed sync behaviours and play an emerge or
 * vanish animator; this runs as one coroutine that a newer change stops. Without either, the
 * children switch at once. Nested Visibility components initialize ancestors first, so a parent
 * sets its default child state before its children set theirs. Animations can be skipped when the
 * change arrives in the same frame as OnEnableEx.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVETIA.Essentials
{
    [DefaultExecutionOrder(-50)]
    public abstract class Visibility : InitializationBehaviour
    {
        /// <summary>
        /// Pairs a sync behaviour with whether it should be interrupted, reset and restarted each
        /// time it is waited on, instead of only being awaited.
        /// </summary>
        [Serializable]
        public struct SyncIniResetSruct
        {
            public SyncInitializationBehaviour behaviour;
            public bool resetAndStart;
        }

        [SerializeField, FormerlySerializedAs("servicesToWaitBeforeBecomingVisible")]
        private List<SyncIniResetSruct> servicesToWaitForBeforeEmerging = new List<SyncIniResetSruct>();

        [SerializeField, FormerlySerializedAs("servicesToWaitBeforeBecomingInvisible")]
        private List<SyncIniResetSruct> servicesToWaitForBeforeVanishing = new List<SyncIniResetSruct>();

        [SerializeField, FormerlySerializedAs("becomeVisibleAnimation")]
        private AVisibilityAnimator emergeAnimation;

        [SerializeField, FormerlySerializedAs("becomeInvisibleAnimation")]
        private AVisibilityAnimator vanishAnimation;

        [SerializeField, FormerlySerializedAs("skipInitialEmergeAnimation"), Tooltip("Skips emerge-animation when triggered in same frame as OnEnableEx")]
        bool skipFirstFrameEmergeAnimation = false;

        [SerializeField, FormerlySerializedAs("skipInitialVanishAnimation"), Tooltip("Skips vanish-animation when triggered in same frame as OnEnableEx")]
        bool skipFirstFrameVanishAnimation = false;

        [SerializeField] protected bool invert;
        [SerializeField] private bool childrenActiveByDefault;

        private CoroutineEx visibilityCoroutine;
        /// <summary>
        /// Null until the first change on an active object and again after disable, so the next
        /// request counts as a change.
        /// </summary>
        public bool? IsVisible { get; protected set; } = null;
        private int skipAnimationsFrame = -1;
        private bool isInitialized;

        /// <summary>
        /// Runs the nearest ancestor Visibility's initialization before its own, recursively;
        /// isInitialized stops repeat work when several descendants reach the same ancestor.
        /// </summary>
        private void HierarchyInitialize()
        {
            using(TordeRelProfiling.Profile("Visibility HierarchyInitialize"))
            {
                if (isInitialized) return;
                if (transform.parent != null)
                {
                    var v = transform.parent.GetComponentInParent<Visibility>(true);
                    if (v != null)
                        v.HierarchyInitialize();
                }
                if(!enabled) return; // If this component is disabled, we neither go off of this components activity state nor on the parents activity state.
                // this should allow that the parent can set their children inactive without infinite recursion!
            }
            // When children default to active, they are first forced off and then back on, so each
            // one that was active goes through one disable and enable cycle at start.
            if(childrenActiveByDefault)
                SetChildrenActive(false, true);
            // Set before the children are activated: a child Visibility that awakes from that
            // activation calls back into this method and must return at once.
            isInitialized = true;
            
            SetChildrenActive(childrenActiveByDefault, true);
        }

        /// <summary>
        /// On enable, notifies the nearest ancestor Visibility through the Initializer, and clears
        /// IsEnabledInHierarchy when this object is inactive or this component is disabled.
        /// </summary>
        private void HierarchyEnable()
        {
            using(TordeRelProfiling.Profile("Visibility HierarchyEnable"))
            {
                if (transform.parent != null)
                {
                    var v = transform.parent.GetComponentInParent<Visibility>(true);
                    if (v != null)
                        Initializer.NotifyEnabled(v);

                    if (!gameObject.activeInHierarchy || !enabled)
                        IsEnabledInHierarchy = false;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            HierarchyInitialize();
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            isInitialized = false;
        }

        internal override void PreOnEnableEx()
        {
            base.PreOnEnableEx();
            HierarchyEnable();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Stamps the enable frame; SetVisibleCo compares it with the current frame to decide
            // whether to skip animations.
            skipAnimationsFrame = Time.frameCount;
        }

        protected override void OnDisableEx()
        {
            // Cancels any pending wait or animation and clears IsVisible, so the first request
            // after re-enabling is applied even if its value is unchanged.
            StopVisibilityCoroutine();
            IsVisible = null;
            base.OnDisableEx();
        }

        protected void SetVisible(bool? isVisible, bool forceSet = false)
        {
            if (this == null)
                return; // activity of script invalid due to destroy

            // invert flips the request, so with invert set, SetVisible(true) hides the children. A
            // null request throws here, so callers must pass true or false.
            isVisible = isVisible.Value ^ invert;
            // Unity cannot start coroutines on an inactive object, so the children are switched
            // directly with force, and IsVisible is left as it was.
            if (!gameObject.activeInHierarchy)
            {
                SetChildrenActive(isVisible.Value, true);
                return;
            }
            if (isVisible != IsVisible || forceSet)
            {
                StopVisibilityCoroutine();

                IsVisible = isVisible;
                // A wait list or an animator sends the change through the coroutine; otherwise the
                // children switch at once, and the IsVisible check in SetChildrenActive passes
                // because IsVisible was just assigned.
                if (emergeAnimation != null || vanishAnimation != null || servicesToWaitForBeforeEmerging.Count > 0 || servicesToWaitForBeforeVanishing.Count > 0)
                {
                    StartCoroutine(SetVisibleCo(IsVisible.Value), out visibilityCoroutine);
                }
                else
                {
                    SetChildrenActive(IsVisible.Value);
                }

                SetChanged();
            }
        }

        private IEnumerable SetVisibleCo(bool visible)
        {
            // Example: SetVisible(true) in the same frame as OnEnableEx, with
            // skipFirstFrameEmergeAnimation set, shows the children at once and lets the emerge
            // animator jump ahead through Skip.
            if (skipAnimationsFrame == Time.frameCount &&
                ((visible && skipFirstFrameEmergeAnimation) ||
                 (!visible && skipFirstFrameVanishAnimation)))
            {
                if (visible && skipFirstFrameEmergeAnimation)
                    emergeAnimation?.Skip();
                if (!visible && skipFirstFrameVanishAnimation)
                    vanishAnimation?.Skip();
                SetChildrenActive(visible);
                yield break;
            }

            if (!visible)
            {
                if (servicesToWaitForBeforeVanishing.Count > 0)
                    yield return YieldForSyncServicesToFinish(servicesToWaitForBeforeVanishing);
                if (vanishAnimation != null)
                {
                    if (!vanishAnimation.IsInitialized())
                        Initializer.StartInitialization(vanishAnimation);
                    yield return WaitForServiceToAwake(vanishAnimation);

                    yield return Delayer(vanishAnimation.Delay);

                    // When the animator's SyncState is Sync, this branch starts nothing and leaves
                    // the children as they are.
                    if (vanishAnimation.SyncState != SyncState.Sync)
                    {
                        if (emergeAnimation != null && emergeAnimation.IsInitialized())
                            emergeAnimation.StopAnimation();
                        // Runs when the animation ends; without force it does nothing if IsVisible
                        // has become true again in the meantime.
                        vanishAnimation.OnNextAnimationEnded += () => { SetChildrenActive(false); };
                        vanishAnimation.StartAnimation(this);
                    }
                }
                else
                {
                    if (emergeAnimation != null && emergeAnimation.IsInitialized())
                        emergeAnimation.StopAnimation();
                    SetChildrenActive(false);
                }
            }
            else
            {
                // The children are held hidden while the show waits for services or a delay; force
                // is needed because IsVisible is already true.
                if (servicesToWaitForBeforeEmerging.Count > 0 || (emergeAnimation != null && emergeAnimation.Delay > 0))
                   SetChildrenActive(false, true);
                if (servicesToWaitForBeforeEmerging.Count > 0)
                    yield return YieldForSyncServicesToFinish(servicesToWaitForBeforeEmerging);

                if (emergeAnimation != null)
                {
                    if (!emergeAnimation.IsInitialized())
                        Initializer.StartInitialization(emergeAnimation);
                    yield return WaitForServiceToAwake(emergeAnimation);

                    yield return Delayer(emergeAnimation.Delay);

                    if (emergeAnimation.SyncState != SyncState.Sync)
                    {
                        if (vanishAnimation != null && vanishAnimation.IsInitialized())
                            vanishAnimation.StopAnimation();
                        emergeAnimation.StartAnimation(this);
                        // Here the children activate as soon as the animation starts, whereas
                        // hiding waits for the vanish animation to end.
                        SetChildrenActive(true);
                    }
                }
                else
                {
                    if (vanishAnimation != null && vanishAnimation.IsInitialized())
                        vanishAnimation.StopAnimation();
                    SetChildrenActive(true);
                }
            }
        }

        /// <summary>
        /// First interrupts and resets the entries marked resetAndStart in the list for the current
        /// direction, then restarts each such entry of toWait in Auto mode and awaits the entries
        /// one by one in list order. Disabled entries are neither reset nor restarted, but they are
        /// still awaited.
        /// </summary>
        private IEnumerable YieldForSyncServicesToFinish(List<SyncIniResetSruct> toWait)
        {
            if (!IsVisible.Value)
            {
                for (int i = 0; i < servicesToWaitForBeforeVanishing.Count; i++)
                {
                    if (servicesToWaitForBeforeVanishing[i].behaviour.enabled && servicesToWaitForBeforeVanishing[i].resetAndStart)
                        servicesToWaitForBeforeVanishing[i].behaviour.InterruptAndResetSyncronization();
                }
            }

            if (IsVisible.Value)
            {
                for (int i = 0; i < servicesToWaitForBeforeEmerging.Count; i++)
                {
                    if (servicesToWaitForBeforeEmerging[i].behaviour.enabled && servicesToWaitForBeforeEmerging[i].resetAndStart)
                        servicesToWaitForBeforeEmerging[i].behaviour.InterruptAndResetSyncronization();
                }
            }

            for (int i = 0; i < toWait.Count; i++)
            {
                if (toWait[i].behaviour.enabled && toWait[i].resetAndStart)
                    toWait[i].behaviour.StartSyncronization(SyncMode.Auto, this);
                yield return WaitForServiceSync(toWait[i].behaviour);
            }
        }

        public IEnumerable Delayer(float delay)
        {
            yield return WaitForRealSeconds(delay);
        }

        /// <summary>
        /// Measures unscaled real time, so delays still run out when Time.timeScale is 0.
        /// </summary>
        public static IEnumerator WaitForRealSeconds(float time)
        {
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + time)
            {
                yield return null;
            }
        }

        private void StopVisibilityCoroutine()
        {
            if (visibilityCoroutine == null)
                return;
            visibilityCoroutine.Stop();
            visibilityCoroutine = null;
        }

        /// <summary>
        /// Without force, the change applies only when it matches IsVisible, so a late callback for
        /// an outdated state does nothing; a null IsVisible never matches. Only direct children
        /// whose activeSelf differs are toggled.
        /// </summary>
        private void SetChildrenActive(bool isActive, bool force = false)
        {
            if(!force && IsVisible != isActive)
                return;
            for (int i = 0; i < transform.childCount; i++)
            {
                var c = transform.GetChild(i);
                if(c == null)
                    continue;
                var go = c.gameObject;
                if (go.activeSelf != isActive)
                    go.SetActive(isActive);
            }
        }
    }
}
