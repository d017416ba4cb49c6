/*
 * Stores the caller's text component, then hands the new text to a subclass's UpdateText for
 * display.
 */
using TMPro;

namespace ZALVETIA.Essentials {
  public abstract class AUITextUpdater : InitializationBehaviour, IUITextUpdater {
    protected TextMeshProUGUI uiText { get; private set; }

    public void HandleTextUpdate(TextMeshProUGUI uiText, string newText) {
      // Set first so UpdateText can read uiText.
      this.uiText = uiText;
      UpdateText(newText);
    }

    protected abstract void UpdateText(string newText);
  }
}
