/*
 * A click forwards to the source delegator's RecenterWithUIButton, which recenters only if the
 * recenter action is enabled.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using Rewired;

public class Camera_RecenterButton : CSButton<Camera_InputDelegator>
{
    protected override void OnClicked()
    {
        Source.RecenterWithUIButton();
    }
}
