/*
 * Shows itself only while the named confirmation pattern button's performed count equals
 * onPerformedCount, and checks again whenever that button signals a change.
 */
using System.Collections;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class RewiredButton_ConfirmationPatternPatternStateVisibility: Essentials.Visibility
	{
		[Injected]
		RewiredButton_ConfirmationPattern rewiredButtonConfirmationPattern;
		[UnityEngine.SerializeField]
		string rewiredButtonConfirmationPatternName;

		/// <summary>
		/// Example: 0 shows before the first correct release, 2 right after the second.
		/// </summary>
		public int onPerformedCount;
		
		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(
				base.AwakeEx(),
				GetService(out rewiredButtonConfirmationPattern, rewiredButtonConfirmationPatternName, false, true, true));
		}

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();

			SetVisible(rewiredButtonConfirmationPattern.ControllerPatternPerformedCount == onPerformedCount, false);
		}
	}
}
