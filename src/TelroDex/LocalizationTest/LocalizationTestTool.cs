/*
 * A Unity component that runs a localization test. On Awake it reads a private list of text files
 * from the ConfigurableLocalizer on the same GameObject through reflection, then builds storage
 * and a dialog window from the prefab and subscribes its handlers to both panels. The cheat GUI
 * panel shows and hides the dialog. The in-game panel, drawn in OnGUI while the dialog exists,
 * raises events that move the shared Selection, reread the CSV through Reader and push the chosen
 * text into the dialog. Most handlers end with UpdateText, which always reads the selection as it
 * stands at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using CheatGuiCustomContent = ZALVETIA.Essentials.CheatGui.CheatGuiCustomContent;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

namespace TelroDex.LocalizationTest
{
    public class LocalizationTestTool : MonoBehaviour
    {
        /// <summary>
        /// Drawn inside the cheat GUI; its DialogShown and DialogHidden events open and close the
        /// dialog.
        /// </summary>
        readonly CheatGuiPanel cheatGuiPanel = new CheatGuiPanel();
        readonly InGamePanel inGamePanel = new InGamePanel();
        
        /// <summary>
        /// The single selection used by every handler; OverflowTester works on its own separate
        /// Selection.
        /// </summary>
        readonly Selection selection = new Selection();

        LocalizationStorage localizationStorage;
        DialogWindow dialogWindow;

        [SerializeField]
        GameObject prefab;
        
        void Awake()
        {
            // The field name must match a non-public instance field of ConfigurableLocalizer. If
            // it does not, GetField returns null and this line throws. If the field holds another
            // type, the as cast yields null.
            global::ConfigurableLocalizer _localizer = GetComponent<global::ConfigurableLocalizer>();
            const System.Reflection.BindingFlags BINDING_FLAGS = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            List<global::ConfigurableLocalizer.LocalizerTextAsset> additionalLocalizerTextFiles = typeof(global::ConfigurableLocalizer).GetField("additionalLocalizerTextFiles", BINDING_FLAGS).GetValue(_localizer) as List<global::ConfigurableLocalizer.LocalizerTextAsset>;
            
            // Storage keeps a reference to the localizer's own list rather than a copy.
            localizationStorage = new LocalizationStorage(additionalLocalizerTextFiles);
            dialogWindow = new DialogWindow(prefab);
            
            cheatGuiPanel.DialogShown += OnDialogShown;
            cheatGuiPanel.DialogHidden += OnDialogHidden;

            inGamePanel.PreviousFileSelected += OnPreviousFileSelected;
            inGamePanel.NextFileSelected += OnNextFileSelected;
            inGamePanel.PreviousLanguageSelected += OnPreviousLanguageSelected;
            inGamePanel.NextLanguageSelected += OnNextLanguageSelected;
            inGamePanel.PreviousLocalizationKeySelected += OnPreviousLocalizationKeySelected;
            inGamePanel.NextLocalizationKeySelected += OnNextLocalizationKeySelected;
            inGamePanel.FileReloaded += OnFileReloaded;
            inGamePanel.LocalizationKeyApplied += OnLocalizationKeyApplied;
            inGamePanel.OverflowTestStarted += OnOverflowTestStarted;
        }

        void OnDialogShown()
        {
            dialogWindow.Show();
            // ReadFile must run before UpdateText so the text comes from the freshly parsed lines
            // of the selected file.
            ReadFile();
            UpdateText();
        }

        void OnDialogHidden()
        {
            dialogWindow.Hide();
        }

        void OnPreviousFileSelected()
        {
            selection.SelectPreviousFile(localizationStorage);
            ReadFile();
            UpdateText();
        }
        
        void OnNextFileSelected()
        {
            selection.SelectNextFile(localizationStorage);
            ReadFile();
            UpdateText();
        }
        
        /// <summary>
        /// A language change needs no reread, because every language is a column of the lines
        /// already loaded.
        /// </summary>
        void OnPreviousLanguageSelected()
        {
            selection.SelectPreviousLanguage(localizationStorage);
            UpdateText();
        }
        
        void OnNextLanguageSelected()
        {
            selection.SelectNextLanguage(localizationStorage);
            UpdateText();
        }
        
        void OnPreviousLocalizationKeySelected()
        {
            selection.SelectPreviousLocalizationKey(localizationStorage);
            SelectedLocalization selected = localizationStorage.GetSelected(selection);
            // After the key moves, the text field is synced to the new key and any earlier error
            // is cleared.
            inGamePanel.localizationKeyText = selected.localizationKey;
            inGamePanel.errorText = "";
            UpdateText();
        }
        
        void OnNextLocalizationKeySelected()
        {
            selection.SelectNextLocalizationKey(localizationStorage);
            SelectedLocalization selected = localizationStorage.GetSelected(selection);
            inGamePanel.localizationKeyText = selected.localizationKey;
            inGamePanel.errorText = "";
            UpdateText();
        }

        void OnFileReloaded()
        {
            // Rereads the current file but keeps the current key and language, so edits made on
            // disk appear at the same place. If the file now has fewer rows, the first row is selected.
            Reader.ReadFile(selection, localizationStorage);
            if (selection.localizationKeyIndex >= localizationStorage.LocalizationKeyCount)
            {
                selection.localizationKeyIndex = 0;
                // The text field is refreshed only when the key was reset; otherwise it keeps
                // showing the same key.
                inGamePanel.localizationKeyText = localizationStorage.GetSelected(selection).localizationKey;
            }
            inGamePanel.errorText = "";
            UpdateText();
        }

        void OnLocalizationKeyApplied()
        {
            // On an unknown key the selection and dialog stay unchanged, and only the error line
            // reports it.
            if (!selection.TrySetLocalizationKey(inGamePanel.localizationKeyText, localizationStorage))
            {
                inGamePanel.errorText = $"Invalid key {inGamePanel.localizationKeyText}";
                return;
            }
            inGamePanel.errorText = "";
            UpdateText();
        }

        void OnOverflowTestStarted()
        {
            // The test leaves the dialog showing the last text it tried. Rereading and UpdateText
            // restore the lines for this tool's selection and put the selected text back.
            OverflowTester.Test(localizationStorage, dialogWindow, selection.fileIndex);
            Reader.ReadFile(selection, localizationStorage);
            UpdateText();
        }

        void ReadFile()
        {
            Reader.ReadFile(selection, localizationStorage);
            
            // The key is reset to the first row and the language kept within the new file's columns,
            // because the old indices may be past the end of the new file.
            selection.localizationKeyIndex = 0;
            // With languageIndex 3 and a new file of three headers, this gives Min(3, 2) = 2, the
            // last language column.
            selection.languageIndex = Mathf.Min(selection.languageIndex, localizationStorage.FieldHeadersCount - 1);
            SelectedLocalization selected = localizationStorage.GetSelected(selection);
            inGamePanel.localizationKeyText = selected.localizationKey;
            inGamePanel.errorText = "";
        }

        /// <summary>
        /// Takes no text argument and reads the selection afresh, so it must run after the
        /// Selection and storage have been updated. The dialog is hidden and shown again before
        /// each SetText.
        /// </summary>
        void UpdateText()
        {
            dialogWindow.Hide();
            dialogWindow.Show();
            
            SelectedLocalization selected = localizationStorage.GetSelected(selection);
            dialogWindow.SetText(selected.text, inGamePanel.useTypewriter);
        }

        /// <summary>
        /// Called by the cheat GUI through this attribute. It returns the cursor advanced past the
        /// panel's rows and tells the panel whether a dialog instance exists.
        /// </summary>
        [CheatGuiCustomContent]
        Cursor DrawCheatGui(Cursor cursor, bool isRenderPass)
        {
            cursor = cheatGuiPanel.Draw(cursor, isRenderPass, dialogWindow.HasInstance);
            return cursor;
        }

        void OnGUI()
        {
            // The in-game panel is only drawn while a dialog instance exists.
            if (dialogWindow.HasInstance)
            {
                inGamePanel.Draw(localizationStorage, dialogWindow, selection);
            }
        }
    }
}
