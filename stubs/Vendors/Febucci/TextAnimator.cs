// Stands in for TextAnimator of Febucci's Text Animator for Unity (namespace Febucci.UI): the component
// that animates the letters of the TextMesh Pro text on its GameObject. It sets that text and holds
// how many characters are shown; nothing is animated.
using TMPro;
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimator : MonoBehaviour
    {
        public int maxVisibleCharacters { get; private set; }

        /// <summary>Sets the text of the TMP text on this GameObject; hideText starts with no character shown.</summary>
        public void SetText(string text, bool hideText)
        {
            TMP_Text tmpText = GetComponent<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.text = text;
            }
            maxVisibleCharacters = hideText ? 0 : (text ?? string.Empty).Length;
        }

        /// <summary>Shows every character at once, ending a typewriter that is under way.</summary>
        public void ShowAllCharacters(bool skipAppearanceEffects)
        {
            TMP_Text tmpText = GetComponent<TMP_Text>();
            maxVisibleCharacters = tmpText != null ? (tmpText.text ?? string.Empty).Length : 0;
        }

        private void Update()
        {
        }
    }
}
