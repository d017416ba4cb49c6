/*
 * Shows its target only while the bound brick manipulation data is valid. When nothing is bound,
 * visibility follows the invert flag.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class BrickManipulationMetaValidVisibility : Visibility<IBinding<BrickHandlerMeta>>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!Source.IsBound)
            {
                SetVisible(invert, forceSet: false);
                return;
            }

            SetVisible(Source.Data.Valid, forceSet: false);
        }
    }
}
