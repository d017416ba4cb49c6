using UnityEngine;

namespace TelroDex.LocalizationTest
{
    /// <summary>
    /// What the current selection points at: the file, language, key and text, with the position
    /// texts ("2/5") shown in the panels.
    /// </summary>
    public class SelectedLocalization
    {
        public TextAsset file;
        public string language;
        public string localizationKey;
        public string text;
        public string fileIndexText;
        public string languageIndexText;
        public string localizationKeyIndexText;
    }
}
