/*
 * Shows or hides an object depending on whether the bound point-of-interest state's current config
 * has the chosen visible state.
 */
namespace TelroDex
{
    using ZALVETIA.Essentials;

    public class PointOfInterestVisibleStateVisibility : Visibility<PointOfInterestState>
    {
        [UnityEngine.SerializeField]
        VisibleOnType visibleOn = VisibleOnType.Activated;
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!Source.IsBound)
            {
                // With no bound state, visibility falls back to the invert setting alone.
                SetVisible(invert);
            }
            else
            {
                SetVisible(Source.CurrentStateConfig != null && Source.CurrentStateConfig.VisibleState == (int)visibleOn);
            }
        }
    }
}
