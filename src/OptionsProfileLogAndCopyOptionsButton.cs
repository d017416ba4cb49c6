/*
 * A button that, when clicked, logs the options profile as indented JSON and copies it to the
 * system clipboard.
 */
using System.Collections;
using ZALVETIA.Essentials;

public class OptionsProfileLogAndCopyOptionsButton : CSButton
{
	[Injected]
	private OptionsProfile optionsProfile;
	
	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out optionsProfile)
		);
	}

	protected override void OnClicked()
	{
		optionsProfile.CopyOptionsToSystemCopyBuffer();
	}
}
