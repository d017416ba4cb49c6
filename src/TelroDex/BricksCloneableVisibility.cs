using ZALVETIA.Essentials;

namespace TelroDex
{
    /// <summary>
    /// Shows its target only when the bound brick meta is valid and its brick reports being
    /// cloneable; an unbound or invalid meta shows it only when invert is set.
    /// </summary>
    public class BricksCloneableVisibility : Visibility<IBinding<BrickHandlerMeta>>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!Source.IsBound || !Source.Data.Valid)
            {
                SetVisible(invert, false);
                return;
            }

            SetVisible(Source.Data.Brick.IsCloneable(out _), false);
        }
    }
}
