using TMPro;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Implement this on the scene singleton that implements the text for the number changes.
    /// </summary>
    public interface IUITextUpdater
    {
        /// <summary>
        /// Gets the target label and the new string. How the text changes is left to the
        /// implementer.
        /// </summary>
        void HandleTextUpdate(TextMeshProUGUI uiText, string newText);
    }
}
