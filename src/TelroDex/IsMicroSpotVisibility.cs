/*
 * Shows the element when the bound construction spot is a micro spot; with no spot bound,
 * visibility falls back to the invert flag.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class IsMicroSpotVisibility : ZALVETIA.Essentials.Visibility<IBinding<ConstructionSpot>>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!Source.IsBound)
            {
                SetVisible(invert, false);
                return;
            }

            SetVisible(Source.Data.IsMicroSpot, false);
        }
    }
}
