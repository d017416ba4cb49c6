/*
 * Shows this object only when the bound selected RewiredSelectable is its Source; while nothing is
 * bound, SetVisible receives the invert flag.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class SelectedRewiredSelectableVisibility : Visibility<RewiredSelectable, IBinding<RewiredSelectable>>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (!this.Source2.IsBound)
            {
                base.SetVisible(this.invert);
                return;
            }
            base.SetVisible(this.Source2.Data == this.Source);
        }
    }
}
