/*
 * Copies a PointOfInterestState's current interaction localization key into an injected string
 * binding whenever the source service changes.
 */
using System.Collections;
using System.Collections.Generic;
using TelroDex;
using ZALVETIA.Essentials;

public class PointOfInterestStateInteractionTextBinder: InitializationBehaviour<PointOfInterestState>
{
	[Injected]
	RootBinding<string> targetBinding = null;
	[UnityEngine.SerializeField]
	string targetBindingName = null;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out targetBinding, targetBindingName, false, true, false)
		);
	}
	
	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();

		// Nothing is written while the source is unbound. A bound source without a state config
		// writes null.
		if (!source.IsBound)
		{
			return;
		}

		targetBinding.SetImmediate(source.CurrentStateConfig != null ? source.CurrentStateConfig.InteractionLokaKey : null);
	}
}
