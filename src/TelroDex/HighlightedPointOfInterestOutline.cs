/*
 * Turns this object's outline on only while the named highlight binding holds the point of
 * interest injected for this object. Both are resolved during AwakeEx, and the check reruns on
 * every service change, so the outline follows highlight changes.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class HighlightedPointOfInterestOutline : InitializationBehaviour
    {
        [SerializeField]
        private string highlightedPointOfInterestBindingName = "HighlightedPointOfInterest";

        [Injected]
        private IBinding<PointOfInterest> highlightedPointOfInterestBinding;

        [SerializeField]
        private Outline outline;

        [Injected]
        private PointOfInterest pointOfInterest;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                                 GetService(out highlightedPointOfInterestBinding, highlightedPointOfInterestBindingName, false, true, true),
                                 GetService(out pointOfInterest));
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            
            // Leaves the outline untouched until both the point of interest and an outline
            // reference exist.
            if (pointOfInterest == null || outline == null)
            {
                return;
            }
            
            outline.enabled = highlightedPointOfInterestBinding.IsBound && highlightedPointOfInterestBinding.Data == pointOfInterest;
        }
    }
}
