/*
 * Makes a control interactable only when the bound BrickHandlerMeta is valid and its brick allows
 * rotation; with no binding, invert decides.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class BricksRotatableInteractability : Interactability<IBinding<BrickHandlerMeta>>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!Source.IsBound)
            {
                SetInteractable(invert);
                return;
            }

            SetInteractable(Source.Data.Valid && Source.Data.Brick.allowRotation);
        }
    }
}
