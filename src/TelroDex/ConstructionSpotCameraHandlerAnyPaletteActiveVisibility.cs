/*
 * Shows its object only while the ConstructionSpotCameraHandler reports any palette active,
 * rechecked whenever the service changes.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class ConstructionSpotCameraHandlerAnyPaletteActiveVisibility : Visibility<ConstructionSpotCameraHandler>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            SetVisible(Source.HasAnyPaletteActive);
        }
    }
}
