/*
 * Tracks active screen touches once per Rewired input-source update and sorts each touch by
 * whether it began over the UI and whether it is over the UI now. Each update walks Unity's touch
 * list. It takes a pooled TouchData for a new finger id or refreshes the existing one. It then
 * drops every tracked touch not refreshed in the current frame and raises TouchesUpdated. The
 * query methods filter the shared CurrentTouches list by TouchSelector flags, so their results
 * reflect the latest update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System.Linq;
using ZALVETIA.Essentials;
using System.Reflection;
using UnityEngine.EventSystems;

namespace ZALVETIA.GameSDK.PlayerInput
{
    public static class CSTouchInput
    {
        /// <summary>
        /// Flags are matched as a set: a touch qualifies only if its current flags contain every
        /// bit of the selector. Combining a Started flag with a Currently flag narrows the result,
        /// while both flags of the same pair match nothing, since each touch carries exactly one of
        /// each pair.
        /// </summary>
        [Flags]
        public enum TouchSelector
        {
            /// <summary>
            /// All has every bit set, and the query methods treat it as a wildcard rather than
            /// running the bitmask test.
            /// </summary>
            All = -1,
            StartedOverGUI = (1 << 0),
            StartedNotOverGUI = (1 << 1),

            CurrentlyOverGUI = (1 << 2),
            CurrentlyNotOverGUI = (1 << 3),

            /// <summary>
            /// Touches that began and stay off the GUI.
            /// </summary>
            Restricted = StartedNotOverGUI | CurrentlyNotOverGUI
        }

        public static event Action TouchesUpdated;

        /// <summary>
        /// Prevents subscribing twice to Rewired events, because registration is attempted both at
        /// load and on each Rewired initialization.
        /// </summary>
        static bool Registered = false;

        static readonly GenericObjectPool<TouchData> TouchPool = new GenericObjectPool<TouchData>(10);
        /// <summary>
        /// Keyed by Unity finger id and kept in step with CurrentTouches; entries are added to and
        /// removed from both together.
        /// </summary>
        static readonly Dictionary<int, TouchData> CurrentTouchesLookup = new Dictionary<int, TouchData>();
        /// <summary>
        /// The queries read this list, and GetTouch indices follow its order, which is the order in
        /// which touches were first seen.
        /// </summary>
        static readonly List<TouchData> CurrentTouches = new List<TouchData>();

        private class TouchData
        {
            internal int TouchId { get; private set; }
            internal bool OverUIOnDown { get; private set; }
            /// <summary>
            /// Frame in which this touch was last initialized or updated; the update loop removes
            /// any touch whose value is not the current frame.
            /// </summary>
            internal int TouchedFrameCnt { get; private set; }
            internal bool CurrentlyOverUI { get; private set; }
            internal Touch UnityData { get; private set; }

            internal TouchSelector CurrentFlags { get; private set; }

            /// <summary>
            /// Sets every property, because pooled objects still hold the previous touch's values.
            /// The over-UI state at this moment is fixed as OverUIOnDown for the life of the touch.
            /// </summary>
            public void Initialize(int touchId, Touch unityData)
            {
                TouchedFrameCnt = Time.frameCount;
                UnityData = unityData;
                TouchId = touchId;
                OverUIOnDown = TouchOverUI();
                CurrentlyOverUI = OverUIOnDown;

                CurrentFlags =
                    (OverUIOnDown ? TouchSelector.StartedOverGUI : TouchSelector.StartedNotOverGUI) |
                    (CurrentlyOverUI ? TouchSelector.CurrentlyOverGUI : TouchSelector.CurrentlyNotOverGUI);
            }

            /// <summary>
            /// Reflection handle on BaseEventData's private m_EventSystem field, used to tell which
            /// EventSystem the shared PointerEventData was built for.
            /// </summary>
            FieldInfo EventDataEventSystemField = typeof(BaseEventData).GetField("m_EventSystem", false).field;

            static List<RaycastResult> raycastHelper = new List<RaycastResult>();
            LayerMask blockingLayers = 1 << LayerMask.NameToLayer("UI");
            /// <summary>
            /// Raycasts at the touch position and returns true when any valid hit lies on the UI
            /// layer. The static PointerEventData is rebuilt when EventSystem.current differs from
            /// the one it was made for; otherwise it is reset and reused.
            /// </summary>
            private bool TouchOverUI()
            {
                var currEventSystem = EventSystem.current;

                if (pointerEventData == null || currEventSystem != (EventSystem)EventDataEventSystemField.GetValue(pointerEventData))
                {
                    pointerEventData = new PointerEventData(currEventSystem);
                }
                else
                {
                    pointerEventData.Reset();
                }
                pointerEventData.position = this.UnityData.position;
        
                currEventSystem.UpdateModules();
                currEventSystem.RaycastAll(pointerEventData, raycastHelper);

                for (int i = 0; i < raycastHelper.Count; i++)
                {
                    var curr = raycastHelper[i];
                    if (curr.isValid && blockingLayers.ContainsLayer(curr.gameObject.layer))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Refreshes the Unity data and the current over-UI state; OverUIOnDown keeps the value
            /// set in Initialize.
            /// </summary>
            internal void Update(Touch unityData)
            {
                TouchedFrameCnt = Time.frameCount;
                UnityData = unityData;
                CurrentlyOverUI = TouchOverUI();

                CurrentFlags = 
                    (OverUIOnDown ? TouchSelector.StartedOverGUI : TouchSelector.StartedNotOverGUI) | 
                    (CurrentlyOverUI ? TouchSelector.CurrentlyOverGUI : TouchSelector.CurrentlyNotOverGUI);
            }

            static PointerEventData pointerEventData;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Initialize()
        {
            ReInput.InitializedEvent += ReInput_InitializedEvent;
            // Called directly as well as subscribed, so registration also happens when Rewired is
            // already initialized; the Registered flag keeps the two paths from subscribing twice.
            ReInput_InitializedEvent();
        }

        private static void ReInput_InitializedEvent()
        {
            if (Registered) { return; }
            ReInput.InputSourceUpdateEvent += ReInput_InputSourceUpdateEvent;
            ReInput.ShutDownEvent += ReInput_ShutDownEvent;

            CSTouchInput.Registered = true;
        }

        /// <summary>
        /// Unsubscribes and clears Registered so that a later Rewired initialization can register
        /// again.
        /// </summary>
        private static void ReInput_ShutDownEvent()
        {
            ReInput.ShutDownEvent -= ReInput_ShutDownEvent;
            ReInput.InputSourceUpdateEvent -= ReInput_InputSourceUpdateEvent;
            Registered = false;
        }

        private static void ReInput_InputSourceUpdateEvent()
        {
            int touchCount = UnityEngine.Input.touchCount;
            int frameCount = Time.frameCount;

            for (int i = 0; i < touchCount; ++i)
            {
                Touch curr = Input.GetTouch(i);

                // Ended and canceled touches are not refreshed this frame, so the cleanup loop
                // below releases them.
                if(curr.phase == TouchPhase.Ended || curr.phase == TouchPhase.Canceled)
                    continue;

                int touchId = curr.fingerId;
                
                TouchData existingTouch;

                if (!CurrentTouchesLookup.TryGetValue(touchId, out existingTouch))
                {
                    // A finger id not seen before gets a TouchData from the pool and is indexed in
                    // both collections.
                    TouchPool.GetObject(ref existingTouch);
                    existingTouch.Initialize(touchId, curr);
                    CurrentTouchesLookup.Add(touchId, existingTouch);
                    CurrentTouches.Add(existingTouch);
                }
                else
                {
                    existingTouch.Update(curr);
                }
            }

            for (int i = 0; i < CurrentTouches.Count; ++i)
            {
                var curr = CurrentTouches[i];
                // A tracked touch not refreshed this frame is gone: it is removed from both
                // collections and returned to the pool. Decrementing i after RemoveAt keeps the
                // next element from being skipped.
                if (curr.TouchedFrameCnt != frameCount)
                {
                    CurrentTouchesLookup.Remove(curr.TouchId);
                    CurrentTouches.RemoveAt(i--);
                    TouchPool.ReturnObject(curr);
                }
            }

            TouchesUpdated?.Invoke();
        }

        public static int GetTouchCount(TouchSelector selector = TouchSelector.All)
        {
            // Example: selector StartedOverGUI | CurrentlyNotOverGUI is 1 | 8 = 9. A touch flagged
            // StartedOverGUI | CurrentlyOverGUI is 1 | 4 = 5, and 9 & 5 = 1, which is not 9, so
            // that touch is not counted.
            return CurrentTouches.Count(x => selector.HasFlag(TouchSelector.All) || (selector & x.CurrentFlags) == selector);
        }

        public static IEnumerable<Touch> GetTouches(TouchSelector selector = TouchSelector.All)
        {
            // Returns a deferred LINQ query over CurrentTouches, so enumerating it after a later
            // update yields that update's touches.
            return CurrentTouches.Where(x => selector.HasFlag(TouchSelector.All) || (selector & x.CurrentFlags) == selector).Select(x => x.UnityData);
        }

        public static Touch GetTouch(TouchSelector selector, int idx)
        {
            var curr = CurrentTouches.Where(x => selector.HasFlag(TouchSelector.All) || (selector & x.CurrentFlags) == selector);
            // An index at or past the number of matching touches returns default(Touch). The
            // filter is enumerated once for Count and again for ElementAt.
            if (idx >= curr.Count()) { return default(Touch); }
            
            return curr.ElementAt(idx).UnityData;
        }
    }
}
