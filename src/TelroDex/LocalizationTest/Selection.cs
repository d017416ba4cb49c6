/*
 * Holds the current file, language-column and key-row indices and steps them with wrap-around,
 * using counts from storage. The language index runs over columns 1 and up, because column 0 holds
 * the key. It starts at file 0, language 1 and key 0.
 */
using ZALVETIA.Essentials.Math;

namespace TelroDex.LocalizationTest
{
    public class Selection
    {
        public int fileIndex;
        /// <summary>
        /// Starts at 1 because column 0 is the key column.
        /// </summary>
        public int languageIndex = 1;
        public int localizationKeyIndex;
        
        public void SelectPreviousFile(LocalizationStorage localizationStorage)
        {
            // Stepping back from file 0 with 4 files gives SignedIMod(-1, 4), which wraps to the
            // last file.
            fileIndex = NumberHelper.SignedIMod(fileIndex - 1, localizationStorage.FileCount);
        }

        public void SelectNextFile(LocalizationStorage localizationStorage)
        {
            fileIndex = NumberHelper.SignedIMod(fileIndex + 1, localizationStorage.FileCount);
        }

        public void SelectPreviousLanguage(LocalizationStorage localizationStorage)
        {
            // First is ignored
            languageIndex = NumberHelper.SignedIMod(languageIndex - 1 - 1, localizationStorage.FieldHeadersCount - 1) + 1;
        }

        public void SelectNextLanguage(LocalizationStorage localizationStorage)
        {
            // First is ignored
            languageIndex = NumberHelper.SignedIMod(languageIndex + 1 - 1, localizationStorage.FieldHeadersCount - 1) + 1;
        }

        public void SelectPreviousLocalizationKey(LocalizationStorage localizationStorage)
        {
            localizationKeyIndex = NumberHelper.SignedIMod(localizationKeyIndex - 1, localizationStorage.LocalizationKeyCount);
        }

        public void SelectNextLocalizationKey(LocalizationStorage localizationStorage)
        {
            localizationKeyIndex = NumberHelper.SignedIMod(localizationKeyIndex + 1, localizationStorage.LocalizationKeyCount);
        }
        
        /// <summary>
        /// Leaves localizationKeyIndex unchanged when the key is not found.
        /// </summary>
        public bool TrySetLocalizationKey(string localizationKey, LocalizationStorage localizationStorage)
        {
            if (localizationStorage.TryGetLocalizationKeyIndex(localizationKey, out int i))
            {
                localizationKeyIndex = i;
                return true;
            }
            return false;
        }
    }
}
