/*
 * Shows this element only while a joystick is connected, requiring both Unity's joystick name list
 * and the first Rewired player's joystick count to be non-empty. Each frame, Update compares that
 * state with the cached wasPresent.
 */
using Rewired;
using UnityEngine;

public class ControllerPresentVisibility : ZALVETIA.Essentials.Visibility
{
    bool wasPresent = false;
    Rewired.Player player;

    protected override System.Collections.IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();
        player = ReInput.players.GetPlayer(0);
    }

    void Update()
    {
        // OnServiceChanged runs only when presence flips; it refreshes wasPresent, so the next
        // frame stays quiet until presence flips again.
        if(wasPresent != ControllerPresent)
        {
            OnServiceChanged();
        }
    }

    bool ControllerPresent
    {
        get
        {
            return Input.GetJoystickNames().Length > 0 && player.controllers.joystickCount > 0;
        }
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        wasPresent = ControllerPresent;

        SetVisible(wasPresent);
    }
}
