/*
 * Shows or hides its target depending on whether the action named by the string binding is still
 * enabled in the controller map handler, rechecking when the service changes or the handler raises
 * ControllerMapChanged.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredControllerMapActionEnabledVisibility : Visibility<IBinding<string>, RewiredControllerMapHandler>
    {
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            
            // Paired with the removal in OnDisableEx, so a disabled component no longer reacts to
            // map changes.
            Source2.ControllerMapChanged += Source_ControllerMapChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            
            Source2.ControllerMapChanged -= Source_ControllerMapChanged;
        }

        private void Source_ControllerMapChanged()
        {
            OnServiceChanged();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            SetVisible(Source2.ActionEnabled(Source.Data));
        }
    }
}
