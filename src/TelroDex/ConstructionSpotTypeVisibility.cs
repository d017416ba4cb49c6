/*
 * Shows the target only while the bound construction spot's type appears in the serialized
 * visibleOn list, and re-evaluates whenever the bound service changes.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class ConstructionSpotTypeVisibility: Visibility<IBinding<ConstructionSpot>>
    {
        [UnityEngine.SerializeField]
        private List<ConstructionSpot.ConstructionSpotType> visibleOn;
        
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (!Source.IsBound)
            {
                // With nothing bound, the state is just the invert flag.
                SetVisible(invert, forceSet: false);
                return;
            }

            SetVisible(visibleOn.Contains(Source.Data.SpotType), forceSet: false);
        }
    }
}
