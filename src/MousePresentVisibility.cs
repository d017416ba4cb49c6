/*
 * Shows this element only while a mouse is present, both in Unity's input and among the first
 * Rewired player's controllers. Each frame, Update compares that state with the cached wasPresent.
 * Only on a change does it rerun OnServiceChanged, which caches the new state again and sets
 * visibility.
 */
using Rewired;
using UnityEngine;

public class MousePresentVisibility : ZALVETIA.Essentials.Visibility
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
        if(wasPresent != MousePresent)
        {
            OnServiceChanged();
        }
    }

    bool MousePresent
    {
        get
        {
            return Input.mousePresent && player.controllers.hasMouse;
        }
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        wasPresent = MousePresent;

        SetVisible(wasPresent);
    }
}
