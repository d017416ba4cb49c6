/*
 * On click, calls the profile's sandbox toggle with true for the bound spot's selected slot. It
 * does nothing when no spot is bound or the spot has no sandbox mode.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class ConstructionSpotSlotActivateSandboxModeButton : CSButton<ZALVETIA.Essentials.IBinding<ConstructionSpot>, ConstructionsProfile>
    {
        protected override void OnClicked()
        {
            if (!Source.IsBound || !Source.Data.HasSandboxMode) return;

            Source2.ToggleSandboxModeOnSlot(Source.Data, Source2.GetSelectedSlot(Source.Data), true);
        }
    }
}
