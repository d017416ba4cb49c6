/*
 * Holds the list of localization text files, plus the header row and parsed lines of the file read
 * most recently. Reader fills it through ClearLines, SetFieldHeaders and AddLine. Selection reads
 * its counts to wrap indices, and GetSelected turns a Selection into the strings the panel and
 * dialog display. The file list is kept as passed in, while lines and headers are replaced on
 * every read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex.LocalizationTest
{
    public class LocalizationStorage
    {
        public bool HasFiles => files.Count != 0;

        public bool HasText => lines.Count != 0;

        public int FileCount => files.Count;
        
        /// <summary>
        /// Includes the key column; Selection wraps the language index over this count minus one.
        /// </summary>
        public int FieldHeadersCount => fieldHeaders.Length;
        
        public int LocalizationKeyCount => lines.Count;

        readonly List<ConfigurableLocalizer.LocalizerTextAsset> files;
        readonly List<Line> lines = new List<Line>();

        /// <summary>
        /// Null until a header row has been parsed; after that it keeps the last successfully
        /// parsed header record.
        /// </summary>
        string[] fieldHeaders;

        public LocalizationStorage(List<ConfigurableLocalizer.LocalizerTextAsset> files)
        {
            this.files = files;
        }

        /// <summary>
        /// Every field is built from the same selection. The file and index strings guard against
        /// missing data, but the language and text lookups index directly, so callers must keep
        /// languageIndex and localizationKeyIndex inside the current headers and lines.
        /// </summary>
        public SelectedLocalization GetSelected(Selection selection)
        {
            SelectedLocalization selected = new SelectedLocalization
            {
                file = GetFile(selection),
                language = GetLanguage(selection),
                localizationKey = GetLocalizationKey(selection),
                text = GetText(selection),
                fileIndexText = GetFileIndexText(selection),
                languageIndexText = GetLanguageIndexText(selection),
                localizationKeyIndexText = GetLocalizationKeyIndexText(selection)
            };
            return selected;
        }

        TextAsset GetFile(Selection selection)
        {
            if (files != null && files.Count > selection.fileIndex)
            {
                return files[selection.fileIndex].TextFile;
            }
            // Returned when fileIndex is at or past the end of the list.
            return null;
        }

        string GetLanguage(Selection selection)
        {
            // The language name is the header of the selected column.
            if (fieldHeaders != null)
            {
                return fieldHeaders[selection.languageIndex];
            }
            return "";
        }

        string GetLocalizationKey(Selection selection)
        {
            if (lines.Count != 0)
            {
                return lines[selection.localizationKeyIndex].fields[0];
            }
            return "";
        }

        string GetText(Selection selection)
        {
            if (HasFiles && HasText)
            {
                // The text is the cell at row localizationKeyIndex and column languageIndex.
                return lines[selection.localizationKeyIndex].fields[selection.languageIndex];
            }
            return "";
        }

        string GetFileIndexText(Selection selection)
        {
            if (files != null)
            {
                // Shown one-based: fileIndex 0 with 3 files gives "1/3".
                return $"{selection.fileIndex + 1}/{files.Count}";
            }
            return "";
        }

        string GetLanguageIndexText(Selection selection)
        {
            if (fieldHeaders != null)
            {
                // Column 0 is the key, so the index is shown against the last header index. With
                // headers Key, en, de, fr and languageIndex 1, this gives "1/3".
                return $"{selection.languageIndex}/{fieldHeaders.Length - 1}";
            }
            return "";
        }

        string GetLocalizationKeyIndexText(Selection selection)
        {
            // Shown one-based: index 0 with 12 lines gives "1/12", and with no lines it gives
            // "1/0".
            return $"{selection.localizationKeyIndex + 1}/{lines.Count}";
        }

        public void ClearLines()
        {
            lines.Clear();
        }

        public void AddLine(Line line)
        {
            lines.Add(line);
        }

        public void SetFieldHeaders(string[] fieldHeaders)
        {
            this.fieldHeaders = fieldHeaders;
        }

        /// <summary>
        /// Matches the key exactly with ordinal, case-sensitive string equality; if keys repeat,
        /// the first matching row wins.
        /// </summary>
        public bool TryGetLocalizationKeyIndex(string localizationKey, out int index)
        {
            index = lines.FindIndex(l => l.LocalizationKey == localizationKey);
            return index != -1;
        }
    }
}
