/*
 * Shows or hides an element based on the selected spot. With no spot bound, the invert flag sets
 * visibility; otherwise the spot's FinishSilently flag does.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class ConstructionSpotFinishSilentlyVisibility : Visibility<IBinding<ConstructionSpot>>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if(!Source.IsBound)
            {
                SetVisible(invert, false);
            }
            else
            {
                SetVisible(Source.Data.FinishSilently, false);
            }
        }
    }
}
