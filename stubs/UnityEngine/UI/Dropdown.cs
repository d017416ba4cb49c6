// Stand-in for UnityEngine.UI.Dropdown: the shared DropdownBase with a Text caption.
namespace UnityEngine.UI
{
    public class Dropdown : DropdownBase
    {
        [SerializeField] private Text m_CaptionText;

        protected override void SetCaptionText(string text)
        {
            if (m_CaptionText != null)
                m_CaptionText.text = text;
        }
    }
}
