/*
 * Sets every text in one file into the dialog, with the typewriter off, and logs a warning for
 * each one the dialog reports as overflowing. It uses a fresh Selection, so the caller's selection
 * is untouched, but it rereads the file into the shared storage and replaces its lines. It visits
 * all keys of one language, then moves to the next language, and stops once both indices wrap back
 * to their start.
 */
using UnityEngine;

namespace TelroDex.LocalizationTest
{
    public static class OverflowTester
    {
        public static void Test(LocalizationStorage localizationStorage, DialogWindow dialogWindow, int fileIndex)
        {
            // A new Selection starts at language 1 and key 0, so the loop begins at the first
            // language column and the first row.
            Selection temporarySelection = new Selection
            {
                fileIndex = fileIndex
            };
            int startLanguageIndex = temporarySelection.languageIndex;
            int startKeyIndex = temporarySelection.localizationKeyIndex;
            
            Reader.ReadFile(temporarySelection, localizationStorage);

            while (true)
            {
                SelectedLocalization selected = localizationStorage.GetSelected(temporarySelection);
                string text = selected.text;
                dialogWindow.SetText(text, false);
                if (dialogWindow.IsTextOverflowing)
                {
                    Debug.LogWarning($"{selected.file.name}   {selected.localizationKey}   {selected.language}   is overflowing");
                }
                // When the key index wraps back to its start, one language is finished. With 3
                // keys and headers Key, en, de, the pairs visited are (1,0), (1,1), (1,2), (2,0),
                // (2,1), (2,2); the language then wraps back to 1 and the loop breaks after 6
                // checks.
                temporarySelection.SelectNextLocalizationKey(localizationStorage);
                
                if (temporarySelection.localizationKeyIndex == startKeyIndex)
                {
                    temporarySelection.SelectNextLanguage(localizationStorage);
                    if (temporarySelection.languageIndex == startLanguageIndex)
                    {
                        break;
                    }
                }
            }
            
            Debug.Log("Done");
        }
    }
}
