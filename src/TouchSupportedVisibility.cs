/*
 * On each service change, makes this element visible only when Unity reports that touch input is
 * supported.
 */
using Rewired;
using UnityEngine;

public class TouchSupportedVisibility : ZALVETIA.Essentials.Visibility
{
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        SetVisible(Input.touchSupported);
    }
}
