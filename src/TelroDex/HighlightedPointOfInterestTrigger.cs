/*
 * A point-of-interest trigger that passes stay and exit on to its base class only while a shared
 * highlighted-POI binding points at this trigger's own POI. A minifigure staying inside claims the
 * binding if it is empty. Leaving clears it only if this POI holds it. Colliders without a
 * MinifigureAnimatorUpdater in their parents are ignored.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// This will only function when "highlightedPointOfInterestName" is bound to this same POI.
    /// </summary>
    public class HighlightedPointOfInterestTrigger : PointOfInterestTrigger
    {
        [Injected] private PointOfInterest pointOfInterest;
        [Injected] private RootBinding<PointOfInterest> highlightedPointOfInterestBinding;
        [SerializeField] private string highlightedPointOfInterestBindingName;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), GetService(out pointOfInterest),
                GetService(out highlightedPointOfInterestBinding, highlightedPointOfInterestBindingName,
                logErrorWhenNotFound: false));

        }

        protected override void OnTriggerStay(Collider other)
        {
            // Nothing happens while the binding's GameObject is inactive in the hierarchy.
            if (!highlightedPointOfInterestBinding.gameObject.activeInHierarchy) return;
            
            if (!other.GetComponentInParent<MinifigureAnimatorUpdater>()) return;
            
            if (!highlightedPointOfInterestBinding.IsBound)
            {
                //Don't set upward, this setting is only based on the navigation graph.
                //I.e., neighbour a neighbour triggers would also be valid.
                highlightedPointOfInterestBinding.SetImmediate(pointOfInterest);
            }
            
            // Checked again after the claim because another POI may already hold the binding, and
            // then this trigger's stay must not be forwarded.
            if (highlightedPointOfInterestBinding.IsBound && highlightedPointOfInterestBinding.Data == pointOfInterest)
            {
                base.OnTriggerStay(other);
            }
        }

        protected override void OnTriggerExit(Collider other)
        {
            if (!other.GetComponentInParent<MinifigureAnimatorUpdater>()) return;
            
            Exit();
        }

        protected override void Exit()
        {
            // Only the POI that holds the highlight may clear it, so an exit from a neighbouring
            // trigger leaves another POI's highlight intact.
            if (highlightedPointOfInterestBinding.IsBound && highlightedPointOfInterestBinding.Data == pointOfInterest)
            {
                highlightedPointOfInterestBinding.SetImmediate(default);
                base.Exit();
            }
        }
    }
}
