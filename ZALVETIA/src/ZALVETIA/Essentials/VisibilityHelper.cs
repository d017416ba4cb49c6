/*
 * Provides two polling helpers built on the UI Toolkit scheduler. Each runs Check every
 * pollIntervalMs on the given VisualElement until Cancel clears initialized, which also turns
 * Check into a no-op. ConditionChangedPredicate reports a bool predicate's value whenever it
 * differs from the previous one. ObjectRefenceChangedPredicate does the same for an object
 * reference, comparing by reference.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class ConditionChangedPredicate
    {
        private UnityEngine.UIElements.IVisualElementScheduledItem scheduleItem;
        private bool initialized;
        private bool                lastValue;
        private event Func<bool>    predicate              = null;
        private event Action<bool>  conditionChangedCallback  = null;
        
        public ConditionChangedPredicate( UnityEngine.UIElements.VisualElement scheduleElement, Func<bool> predicate, Action<bool> conditionChangedCallback, int pollIntervalMs = 100)
        {
            this.predicate             = predicate;
            this.conditionChangedCallback = conditionChangedCallback;    
            
            initialized = true;
            // Seeding with the negated current result ensures the first Check reports the current
            // value. For example, if the predicate returns true, false is stored, so Check sees a
            // change and calls back with true.
            lastValue   = false == predicate();

            scheduleItem = scheduleElement.schedule.Execute( Check);
            scheduleItem.Every( pollIntervalMs);
            // Until stops the scheduled item once Cancel has run, so the element stops polling.
            scheduleItem.Until( () => false == initialized);
        }
    
        public void Check()
        {
            if( ! initialized)
                return;
            
            var newValue = predicate();
            if( newValue == lastValue)
                return;

            lastValue = newValue;
            conditionChangedCallback( newValue);
        }

        public void Cancel()
        {
            initialized = false;
        }
    }

    public class ObjectRefenceChangedPredicate<T> where T : class
    {
        private UnityEngine.UIElements.IVisualElementScheduledItem scheduleItem;
        private bool initialized;
        /// <summary>
        /// Forces the first Check to call back even when the selector returns null, which equals
        /// the default lastObjectReference.
        /// </summary>
        private bool				                    initialChecked;
        private T				                        lastObjectReference;
        private event Func<T>                           objectSelector;
        private event Action<T>                         referenceChangedCallback;

        public ObjectRefenceChangedPredicate( UnityEngine.UIElements.VisualElement scheduleElement, Func<T> objectSelector, Action<T> referenceChangedCallback, int pollIntervalMs = 100)
        {
            this.referenceChangedCallback = referenceChangedCallback;
            this.objectSelector = objectSelector;
		    
            initialized = true;
		
            scheduleItem = scheduleElement.schedule.Execute( Check);
            scheduleItem.Every( pollIntervalMs);
            scheduleItem.Until( () => false == initialized);
        }

        public void Check()
        {
            if( ! initialized)
                return;
            
            var selected = objectSelector();
            if( selected == lastObjectReference && initialChecked)
                return;
	        
            initialChecked = true;
            lastObjectReference = selected;
            referenceChangedCallback( selected);
        }
        
        public void Cancel()
        {
            initialized = false;
        }
    }
}
