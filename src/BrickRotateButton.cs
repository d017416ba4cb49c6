/*
 * Turns brick rotation into a clickable UI button: once the rotator service is found, each click
 * calls RotateBrick with a default event that carries no player input.
 */
using System.Collections;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using Rewired;

public class BrickRotateButton : CSButton
{
    [Injected] BrickRotator_Rewired rotator;

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
              base.AwakeEx(),
              GetService(out rotator)
              );
    }

    protected override void OnClicked()
    {
        rotator.RotateBrick(default(InputActionEventData));
    }
}
