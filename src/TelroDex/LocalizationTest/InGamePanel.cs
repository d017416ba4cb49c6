/*
 * Draws an immediate-mode panel over the game screen for browsing localization text. It shows rows
 * for file, language and key, each with previous and next buttons and an index label, then the
 * selected text, an error line, a typewriter toggle, a read-only overflow indicator and a test
 * button. Every row takes its rectangle from one Cursor passed by ref, so rows stack downward in
 * call order. The panel holds no selection logic: button presses raise events that its owner
 * handles, and the owner reads back localizationKeyText and useTypewriter. All controls are
 * disabled unless a dialog instance exists and storage has both files and parsed lines.
 */
using System;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.IMGUI;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

namespace TelroDex.LocalizationTest
{
    public class InGamePanel
    {
        /// <summary>
        /// Rewritten by the key text field on every draw and read by the owner when Apply is
        /// pressed; the owner also overwrites it whenever the selected key changes.
        /// </summary>
        public string localizationKeyText = "";
        /// <summary>
        /// Set by the owner and shown on the error line; an empty string leaves that line blank
        /// apart from its caption.
        /// </summary>
        public string errorText = "";
        /// <summary>
        /// Holds the typewriter checkbox state between frames; the owner reads it each time it sets
        /// dialog text.
        /// </summary>
        public bool useTypewriter;
        
        /// <summary>
        /// Width of the two gaps on each side of the index label in every header row.
        /// </summary>
        const float padding = 5;

        /// <summary>
        /// These events are raised from button presses inside Draw and invoked with ?., so a press
        /// with no subscriber does nothing.
        /// </summary>
        public event Action PreviousFileSelected;
        public event Action NextFileSelected;
        public event Action PreviousLanguageSelected;
        public event Action NextLanguageSelected;
        public event Action PreviousLocalizationKeySelected;
        public event Action NextLocalizationKeySelected;
        public event Action FileReloaded;
        public event Action LocalizationKeyApplied;
        public event Action OverflowTestStarted;
        
        
        /// <summary>
        /// Called from OnGUI, which Unity may run several times per frame, so the selection is
        /// fetched from storage on every call and the panel always reflects the current state.
        /// </summary>
        public void Draw(LocalizationStorage localizationStorage, DialogWindow dialogWindow, Selection selection)
        {
            bool fileExists = localizationStorage.HasFiles;
            bool textExists = localizationStorage.HasText;
            
            // The scope greys out and blocks input for every control drawn inside it, but
            // GetSelected and the layout still run while disabled.
            using (new GUIEnabledScope(dialogWindow.HasInstance && fileExists && textExists))
            {
                SelectedLocalization selectedLocalization = localizationStorage.GetSelected(selection);
                
                // Layout starts 8% in from the left and 20 pixels down and stops 10 pixels short
                // of the right edge; on a 1920-wide screen that is x = 153.6 and width = 1920 -
                // 153.6 - 10 = 1756.4.
                float leftMargin = Screen.width * 0.08f;
                Cursor cursor = new Cursor
                {
                    x = leftMargin,
                    y = 20,
                    width = Screen.width - leftMargin - 10
                };
    
                bool isRenderPass = true;
    
                // Each Draw call allocates its row from the cursor before the next one runs, so
                // reordering these calls reorders the rows on screen.
                DrawFileLine(ref 
                    cursor, 
                    isRenderPass: isRenderPass, 
                    PreviousFileSelected, 
                    NextFileSelected, 
                    selectedLocalization.fileIndexText,
                    selectedLocalization.file.name);
                DrawLanguageLine(ref cursor, isRenderPass, PreviousLanguageSelected, NextLanguageSelected, selectedLocalization.languageIndexText, selectedLocalization.language);
                DrawLocalizationKeyLine(ref cursor, selectedLocalization.localizationKeyIndexText);
                DrawTextLine(ref cursor, selectedLocalization);
                DrawErrorLine(ref cursor);
                DrawUseTypeWriterToggle(ref cursor);
                DrawIsTextOverflowingToggle(ref cursor, dialogWindow);
                DrawRunOverflowTestButton(ref cursor, selectedLocalization.file.name);
            }
        }
        
        /// <summary>
        /// The header takes 80 + 80 + 5 + 60 + 5 = 230 pixels, a 100-wide Reload button sits at the
        /// right end, and the file name label fills what is left between them.
        /// </summary>
        void DrawFileLine(ref Cursor cursor, bool isRenderPass, Action previousAction, Action nextAction, string indexText, string label)
        {
            Rect fileLineRect = cursor.Allocate(CheatGui.buttonHeight);
            GetLineHeaderRects(fileLineRect, out var previousRect, out var nextRect, out var paddingRect1, out var indexRect, out var paddingRect2);
            
            Rect reloadButtonRect = fileLineRect;
            reloadButtonRect.width = 100;
        
            Rect labelRect = fileLineRect;
            // With a 1756.4-wide row the label gets 1756.4 - 230 - 100 = 1426.4 pixels.
            labelRect.width = fileLineRect.width - previousRect.width - nextRect.width - paddingRect1.width - indexRect.width - paddingRect2.width - reloadButtonRect.width;
            labelRect.x = paddingRect2.x + paddingRect2.width;
        
            DrawLineHeader(previousAction, nextAction, ref previousRect, ref nextRect, ref indexRect, indexText);
            GUI.Label(labelRect, label, CheatGui.labelStyle);
        
            // Placed directly after the label, so the button's right edge meets the row's right
            // edge.
            reloadButtonRect.x = labelRect.x + labelRect.width;
            if (GUI.Button(reloadButtonRect, "Reload", CheatGui.buttonStyle))
            {
                FileReloaded?.Invoke();
            }
        }

        /// <summary>
        /// Same header layout as the file row but with no extra button, so the language label spans
        /// everything after the header.
        /// </summary>
        static void DrawLanguageLine(ref Cursor cursor, bool isRenderPass, Action previousAction, Action nextAction, string indexText, string label)
        {
            Rect languageLineRect = cursor.Allocate(CheatGui.buttonHeight);
            GetLineHeaderRects(languageLineRect, out var previousRect, out var nextRect, out var paddingRect1, out var indexRect, out var paddingRect2);

            Rect labelRect = languageLineRect;
            labelRect.width = languageLineRect.width - previousRect.width - nextRect.width - paddingRect1.width - indexRect.width - paddingRect2.width;
            labelRect.x = paddingRect2.x + paddingRect2.width;
        
            DrawLineHeader(previousAction, nextAction, ref previousRect, ref nextRect, ref indexRect, indexText);
            GUI.Label(labelRect, label, CheatGui.labelStyle);
        }
        
        /// <summary>
        /// Shared by all three header rows. The Action arguments are the event delegates as they
        /// stood when passed in, so they are null when nothing has subscribed. The ref rectangles
        /// are only read here.
        /// </summary>
        static void DrawLineHeader(Action previousAction, Action nextAction, ref Rect previousRect, ref Rect nextRect, ref Rect indexRect, string indexText)
        {
            if (GUI.Button(previousRect, "←", CheatGui.buttonStyle))
            {
                previousAction?.Invoke();
            }
            if (GUI.Button(nextRect, "→", CheatGui.buttonStyle))
            {
                nextAction?.Invoke();
            }
            GUI.Label(indexRect, indexText, CheatGui.labelStyle);
        }

        /// <summary>
        /// Previous and next raise the key events directly. Typing only changes
        /// localizationKeyText, and the typed key is looked up only when Apply raises
        /// LocalizationKeyApplied. The 80-wide Apply button sits at the right end, and the text
        /// field takes the remaining width.
        /// </summary>
        void DrawLocalizationKeyLine(ref Cursor cursor, string localizationKeyIndexText)
        {
            Rect localizationKeyLineRect = cursor.Allocate(CheatGui.buttonHeight);
            GetLineHeaderRects(localizationKeyLineRect, out var previousRect, out var nextRect, out var paddingRect1, out var indexRect, out var paddingRect2);

            Rect applyButtonRect = localizationKeyLineRect;
            applyButtonRect.width = 80;

            Rect localizationTextFieldRect = localizationKeyLineRect;
            localizationTextFieldRect.width = localizationKeyLineRect.width - previousRect.width - nextRect.width - paddingRect1.width - indexRect.width - paddingRect2.width - applyButtonRect.width;
            localizationTextFieldRect.x = paddingRect2.x + paddingRect2.width;

            applyButtonRect.x = localizationTextFieldRect.x + localizationTextFieldRect.width;
        
            DrawLineHeader(PreviousLocalizationKeySelected, NextLocalizationKeySelected, ref previousRect, ref nextRect, ref indexRect, localizationKeyIndexText);
            // GUI.TextField returns the edited string on each call; assigning it back is what
            // keeps typed characters from one frame to the next.
            localizationKeyText = GUI.TextField(localizationTextFieldRect, localizationKeyText, CheatGui.textFieldStyle);
            if (GUI.Button(applyButtonRect, "Apply", CheatGui.buttonStyle))
            {
                LocalizationKeyApplied?.Invoke();
            }
        }

        /// <summary>
        /// Allocates one caption row with "Text:", then a second block four button-heights tall in
        /// which the selected text is shown.
        /// </summary>
        static void DrawTextLine(ref Cursor cursor, SelectedLocalization selectedLocalization)
        {
            Rect textLabelRect = cursor.Allocate(CheatGui.buttonHeight);
            Rect labelRect = textLabelRect;
            labelRect.width = 40;

            Rect textRect = textLabelRect;
            textRect.x = labelRect.x + labelRect.width;
            textRect.width -= labelRect.width;

            GUI.Label(labelRect, "Text:", CheatGui.labelStyle);
            
            Rect textAreaRect = cursor.Allocate(CheatGui.buttonHeight * 4);
            // The text area's return value is discarded, so anything typed into it is lost and
            // never reaches storage.
            GUI.TextArea(textAreaRect, selectedLocalization.text, CheatGui.textAreaStyle);
        }

        /// <summary>
        /// A 40-wide "Error:" caption, with errorText drawn in the remainder of the row.
        /// </summary>
        void DrawErrorLine(ref Cursor cursor)
        {
            Rect errorRect = cursor.Allocate(CheatGui.buttonHeight);
            Rect labelRect = errorRect;
            labelRect.width = 40;

            Rect textRect = errorRect;
            textRect.x = labelRect.x + labelRect.width;
            textRect.width -= labelRect.width;

            GUI.Label(labelRect, "Error:", CheatGui.labelStyle);
            GUI.Label(textRect, errorText, CheatGui.labelStyle);
        }

        void DrawUseTypeWriterToggle(ref Cursor cursor)
        {
            // Stores the toggle's returned value so the checkbox keeps its state across frames.
            useTypewriter = DrawToggle(ref cursor, "Use Typewriter", useTypewriter);
        }

        /// <summary>
        /// Allocates a row as tall as the toggle, draws a square toggle at its left and a label
        /// after a gap of 10 × ScaleFactor, then returns the possibly changed value. If toggleSize
        /// were 20 and ScaleFactor 2, the label would start 40 pixels right of the row's x.
        /// </summary>
        static bool DrawToggle(ref Cursor cursor, string text, bool value)
        {
            Rect toggleLineRect = cursor.Allocate(CheatGui.toggleSize);
            
            Rect toggleRect = new Rect(toggleLineRect.x, toggleLineRect.y, CheatGui.toggleSize, CheatGui.toggleSize);
            value = GUI.Toggle(toggleRect, value, "", CheatGui.toggleStyle);

            Rect textRect = toggleRect;
            float spacer = 10 * CheatGui.ScaleFactor;
            textRect.x = toggleRect.x + toggleRect.width + spacer;
            textRect.width = toggleLineRect.width - toggleRect.width - spacer;
            GUI.Label(textRect, text, CheatGui.labelStyle);
            return value;
        }

        /// <summary>
        /// The toggle is drawn inside a disabled scope and its return value is ignored, so it
        /// cannot be clicked and always shows the dialog's current overflow state.
        /// </summary>
        static void DrawIsTextOverflowingToggle(ref Cursor cursor, DialogWindow dialogWindow)
        {
            using (new GUIEnabledScope(false))
            {
                DrawToggle(ref cursor, "Is Text Overflowing", dialogWindow.IsTextOverflowing);
            }
        }
        
        /// <summary>
        /// A fixed 400-wide button whose caption names the current file; pressing it raises
        /// OverflowTestStarted.
        /// </summary>
        void DrawRunOverflowTestButton(ref Cursor cursor, string filename)
        {
            Rect runOverflowTestRect = cursor.Allocate(CheatGui.buttonHeight);
            runOverflowTestRect.width = 400;
            if (GUI.Button(runOverflowTestRect, $"Run Overflow Test for {filename}", CheatGui.buttonStyle))
            {
                OverflowTestStarted?.Invoke();
            }
        }

        /// <summary>
        /// Splits a row left to right into previous (80), next (80), a gap (padding), index (60)
        /// and a second gap (padding). Each rectangle is copied from lineRect, so it keeps the
        /// row's y and height. For a row at x = 100 the rectangles start at 100, 180, 260, 265 and
        /// 325, and row content begins at 330.
        /// </summary>
        static void GetLineHeaderRects(Rect lineRect, out Rect previousRect, out Rect nextRect, out Rect paddingRect1, out Rect indexRect, out Rect paddingRect2)
        {
            previousRect = lineRect;
            previousRect.width = 80;

            nextRect = lineRect;
            nextRect.width = 80;
            nextRect.x = previousRect.x + previousRect.width;

            paddingRect1 = lineRect;
            paddingRect1.width = padding;
            paddingRect1.x = nextRect.x + nextRect.width;

            indexRect = lineRect;
            indexRect.width = 60;
            indexRect.x = paddingRect1.x + paddingRect1.width;

            paddingRect2 = lineRect;
            paddingRect2.width = padding;
            paddingRect2.x = indexRect.x + indexRect.width;
        }
    }
}
