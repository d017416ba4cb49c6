// Stand-in for TMPro.TMP_Dropdown: the shared DropdownBase with a TMP_Text caption.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : DropdownBase
    {
        [SerializeField] private TMP_Text m_CaptionText;

        protected override void SetCaptionText(string text)
        {
            if (m_CaptionText != null)
                m_CaptionText.text = text;
        }
    }
}
