/*
 * Shows its content only while the scene handler reports the hub world active.
 */
using ZALVETIA.Essentials;

public class ScenesHandlerHubSceneActiveVisibility : Visibility<SingleSceneHandler>
{
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        SetVisible(Source.HubSceneActive, false);
    }
}
