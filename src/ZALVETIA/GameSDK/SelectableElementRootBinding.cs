/*
 * Holds the currently selected element and lets several selectors compete for it, remembering
 * which selector set the current selection. Selection changes go only through the two-argument
 * SetImmediate, and DataChanges notifies the old element of deselection before notifying the new
 * one of selection.
 */
using ZALVETIA.Essentials;
using System;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
    public class SelectableElementRootBinding : RootBinding<ISelectableElement>
    {
        /// <summary>
        /// Selector that owns the current selection; null when nothing is selected or after a
        /// clear.
        /// </summary>
        IElementSelector lastElementSelector;

        [Obsolete( "SelectableElementRootBinding.SetImmediate is not allowed. Use the overloaded SetImmediate( ISelectableElement, IElementSelector ) instead" )]
        public override void SetImmediate( ISelectableElement data )
        {
            Debug.LogError( "SelectableElementRootBinding.SetImmediate is not allowed. Use the overloaded SetImmediate( ISelectableElement, IElementSelector ) instead!" );
        }

        public void SetImmediate( ISelectableElement data, IElementSelector elementSelector )
        {
            if( elementSelector == null )
            {
                Debug.LogError( "An element may only be selected by an IElementSelector" );
                return;
            }

            // An inactive selector can only clear a selection it owns itself; anything else it
            // sends is ignored.
            if( !elementSelector.Active )
            {
                if( lastElementSelector == elementSelector && data == null )
                    base.SetImmediate( data );
                return;
            }

            // An active selector wins when there is no active owner, when it is the owner, or when
            // its priority is at least the owner's and it selects something. With an owner at
            // priority 5, a priority-3 selector is ignored, a priority-5 one takes over, and a
            // priority-7 one cannot clear the selection.
            if( lastElementSelector == null || !lastElementSelector.Active || lastElementSelector == elementSelector || ( elementSelector.Priority >= lastElementSelector.Priority && data != null ) )
            {
                // Clearing releases ownership, so any selector may select next.
                lastElementSelector = data == null ? null : elementSelector;
                base.SetImmediate( data );
            }
        }

        protected override void DataChanges( ISelectableElement before, ISelectableElement after )
        {
            if( before != null )
                before.OnDeSelected();

            base.DataChanges( before, after );

            if( after != null )
                after.OnSelected();
        }
    }
}
