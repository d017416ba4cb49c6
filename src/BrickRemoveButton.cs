/*
 * When clicked, asks the injected remover to remove a brick, passing empty Rewired input event
 * data.
 */
using System.Collections;
using ZALVETIA.Essentials;

public class BrickRemoveButton : CSButton
{
	[Injected]
	private BrickRemover_Rewired remover;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out remover));
	}

	protected override void OnClicked()
	{
		remover.RemoveBrick(default(Rewired.InputActionEventData));
	}
}
