/*
 * Fallback updater that writes the unescaped text straight into the label, with no animation.
 */
using TMPro;

namespace ZALVETIA.Essentials
{
	public class UITextUpdaterDefault : IUITextUpdater
	{
		public void HandleTextUpdate(TextMeshProUGUI uiText, string newText)
		{
			uiText.text = StringHelper.Unescape(newText);
		}
	}
}
