/*
 * Button that tells the options manager to cancel the options when clicked; the manager is fetched
 * during AwakeEx.
 */
using System.Collections;
using ZALVETIA.Essentials;

public class CancelOptionsButton : CSButton
{
	private OptionsManager optionsManager;

	protected override IEnumerable AwakeEx()
	{
		yield return WaitAll(base.AwakeEx(),
							GetService(out optionsManager)
		);
	}

	protected override void OnClicked()
	{
		optionsManager.CancelOptions();
	}
}
