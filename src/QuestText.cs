using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;
using TelroDex;

public class QuestText: UIText_Localized<IBinding<PointOfInterestState>>
{
	/// <summary>
	/// The localization key is "LC_" followed by the bound point of interest's current state;
	/// empty while unbound.
	/// </summary>
	protected override string GetText()
	{
		return Source.IsBound
			? Localizer.Text(string.Format("LC_{0}", Source.Data.Data))
			: "";
	}
}
