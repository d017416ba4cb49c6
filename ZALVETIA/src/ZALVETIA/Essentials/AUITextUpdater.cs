/*
 * Base for text updaters: the interface entry stores the target label, then hands the string to
 * the subclass's UpdateText, which may keep using that label or fall back to the plain unescaped
 * write below.
 */
using TMPro;

namespace ZALVETIA.Essentials
{
    public abstract class AUITextUpdater : InitializationBehaviour, IUITextUpdater
    {
        protected TextMeshProUGUI uiText;

        void IUITextUpdater.HandleTextUpdate(TextMeshProUGUI uiText, string newText)
        {
            this.uiText = uiText;
            UpdateText(newText);
        }

        protected void HandleTextUpdate(TextMeshProUGUI uiText, string newText)
        {
            uiText.text = StringHelper.Unescape(newText);
        }

        protected abstract void UpdateText(string text);
    }
}
