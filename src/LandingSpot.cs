/*
 * Registers this landing spot with the LandingSpotHandler service while the component is enabled
 * and unregisters it on disable, so the handler's list holds the currently enabled spots.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

public class LandingSpot : InitializationBehaviour
{
    [Injected]
    private LandingSpotHandler landingSpotHandler;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out landingSpotHandler));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        landingSpotHandler.RegisterTeleporter(this);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        landingSpotHandler.UnRegisterTeleporter(this);
    }
}
