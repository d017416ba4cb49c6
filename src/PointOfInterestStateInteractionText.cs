/*
 * Shows localized interaction text for the current state config only when that config exists and
 * is interactable; otherwise the text is empty.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;
using TelroDex;


public class PointOfInterestStateInteractionText: UIText_Localized<PointOfInterestState>
{
	protected override string GetText()
	{
		return Source.CurrentStateConfig != null && Source.CurrentStateConfig.Interactable
			? Localizer.Text(Source.CurrentStateConfig?.InteractionLokaKey)
			: "";
	}
}
