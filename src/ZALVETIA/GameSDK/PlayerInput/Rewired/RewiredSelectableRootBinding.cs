/*
 * Keeps the currently selected RewiredSelectable as a binding and mirrors it into Unity's
 * EventSystem when the last pointer type is a controller. Each change to a non-null selectable
 * calls its Select. Unity selection then happens at most once per frame, a limit shared by all
 * instances through a static frame counter. A change of input type reselects the current
 * selectable, and disabling clears the binding.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredSelectableRootBinding : RootBinding<RewiredSelectable>
    {
        /// <summary>
        /// Static and shared by all instances; starting at -1 lets the first frame pass the check.
        /// </summary>
        static int LastTimeUnitySelectableSetFrameCount = -1;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            SingletonInitializationBehaviour<PointerTypeManager>.instance.OnInputTypeChanged += Instance_OnInputTypeChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            
            // Clearing the binding runs DataChanges with null, which leaves the EventSystem
            // untouched.
            SetImmediate(null);
            if (SingletonInitializationBehaviour<PointerTypeManager>.DoesSingletonInstanceExist())
            {
                SingletonInitializationBehaviour<PointerTypeManager>.instance.OnInputTypeChanged -= Instance_OnInputTypeChanged;    
            }
        }

        private void Instance_OnInputTypeChanged()
        {
            if (Data == null)
            {
                return;
            }

            EventSystemSelect(Data);
        }
        
        protected override void DataChanges(RewiredSelectable before, RewiredSelectable after)
        {
            base.DataChanges(before, after);
            
            if (after != null)
            {
                after.Select();
                // Only the first change in a frame reaches the EventSystem. For example, if frame
                // 50 was already claimed, another change in frame 50 only calls Select. Other code
                // can claim the frame through UpdateEventSystemSelectionThisFrame.
                if (Time.frameCount > LastTimeUnitySelectableSetFrameCount)
                {
                    UpdateEventSystemSelectionThisFrame();
                    EventSystemSelect(after);
                }
            }
        }

        internal static void UpdateEventSystemSelectionThisFrame()
        {
            LastTimeUnitySelectableSetFrameCount = Time.frameCount;
        }

        private void EventSystemSelect(RewiredSelectable selectable)
        {
            if (SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType ==
                PointerTypeManager.PointerType.CONTROLLER)
            {
                // The EventSystem ignores setting the object that is already selected, so clearing
                // first makes Select issue a fresh selection.
                EventSystem.current.SetSelectedGameObject(null);
                // Unity selection follows only if the navigator currently has this selectable
                // selected.
                if (selectable.Selected)
                {
                    selectable.Selectable.Select();
                }
            }
        }
    }
}
