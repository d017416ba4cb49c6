/*
 * Draws a shared, searchable log as one cheat GUI tab. Each Draw places a search field on top,
 * measures the matching entries to size the scroll content, then draws those same entries in a
 * mouse or touch scroll view. It returns the caller's cursor moved past the drawn entries. Entries
 * build their display text lazily, on the first measure or draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
    public class CheatGuiLogPanel : ICheatGuiTabPanel
    {
        Vector2 ICheatGuiTabPanel.ScrollPosition => scrollPosition;
        Rect ICheatGuiTabPanel.ScreenRect => screenRect;

        public static List<CachedLogEntry> Log => log;

        /// <summary>
        /// Static, so every panel shows the same entries; 500 is only the starting capacity, and
        /// nothing here removes entries.
        /// </summary>
        private static readonly List<CachedLogEntry> log = new List<CachedLogEntry>(500);

        private Vector2 scrollPosition;
        private readonly GUIContent content = new GUIContent();
        private readonly SearchField searchField = new SearchField();
        private Rect screenRect;

        Cursor ICheatGuiTabPanel.Draw(Cursor cursor, Rect panel, bool isTouch, 
            ref int scrollFinger, ref Vector2 scrollStartFingerPos, ref bool fingerScrolled)
        {
            screenRect = panel;
            // ScreenRect keeps the whole panel, while the scroll view starts below the search
            // field plus a 3-unit gap.
            panel.yMin += searchField.Height + 3;
            searchField.Draw(ref cursor);

            // Measured with the same search filter as the drawing loop, so the scroll content
            // matches exactly the entries drawn.
            var logSize = GetLogSize();
            var logRect = new Rect(0, 0, logSize.x, logSize.y);

            // scroll view
            if(isTouch)
            {
                scrollPosition = CheatGui.TouchScrollView(panel, scrollPosition, logRect, ref scrollFinger, ref scrollStartFingerPos, ref fingerScrolled);
                GUI.enabled = !fingerScrolled;
            }
            else
                scrollPosition = GUI.BeginScrollView(panel, scrollPosition, logRect, false, false);

            // entries
            GUI.enabled = !fingerScrolled;

            var originalCursor = cursor;
            cursor.y = 0;
            cursor.width = logSize.x;
            for( int i = 0; i < log.Count; ++i )
            {
                var logEntry = log[i];
                if(logEntry.cachedText == null)
                    logEntry.BuildDisplay();

                if(IsMatchingSearch(logEntry, searchField))
                {
                    content.text = logEntry.cachedText;
                    var style = CheatGui.logStyle;
                    GUI.Label(cursor.Allocate(style, content), content, style);
                }
            }

            GUI.enabled = true;
            GUI.EndScrollView();

            cursor.width = originalCursor.width;
            // Layout restarted at 0 inside the scroll view, so cursor.y now holds the drawn
            // height; it is added to the caller's position and the width is restored.
            cursor.y = originalCursor.y + cursor.y;

            return cursor;
        }

        /// <summary>
        /// Width is the widest matching entry plus the scroll bar size; height sums the matching
        /// entries plus one line. For example, two 20-high entries, widest 300, lineHeight 18 and
        /// scrollBarSize 12 give (312, 58).
        /// </summary>
        private Vector2 GetLogSize()
        {
            var result = Vector2.zero;
            for(int i = 0; i < log.Count; ++i)
            {
                var logEntry = log[i];
                if(logEntry.cachedText == null)
                    logEntry.BuildDisplay();

                if(IsMatchingSearch(logEntry, searchField))
                {
                    content.text = logEntry.cachedText;
                    var size = CheatGui.logStyle.CalcSize(content);
                    result.x = Mathf.Max(result.x, size.x);
                    result.y += size.y;
                }
            }
            result.y += CheatGui.lineHeight;
            result.x += CheatGui.scrollBarSize;
            return result;
        }

        void ICheatGuiTabPanel.ScrollToBottom()
        {
            scrollPosition.y = GetLogSize().y;
        }

        void ICheatGuiTabPanel.ScrollToTop()
        {
            scrollPosition = Vector2.zero;
        }

        /// <summary>
        /// An empty search matches every entry, even one without text; otherwise entries with null
        /// or empty text never match, and the rest match on a case-insensitive substring, so "err"
        /// matches "Network Error".
        /// </summary>
        private static bool IsMatchingSearch(CachedLogEntry entry, SearchField searchField)
        {
            if(searchField.IsEmpty)
                return true;

            var searchString = searchField.Text.ToLowerInvariant();

            if(string.IsNullOrEmpty(entry.cachedText))
                return false;

            return entry.cachedText.ToLowerInvariant().Contains(searchString);
        }
    }

    public class SearchField
    {
        public string Text => text;
        public float Height => CheatGui.lineHeight;
        public bool IsEmpty => string.IsNullOrEmpty(Text);

        private string text = "";

        /// <summary>
        /// Splits one line into a text field and a square "x" button on its right that clears the
        /// text; width 300 with lineHeight 20 gives a 280-wide field.
        /// </summary>
        public void Draw(ref Cursor cursor)
        {
            var rect = cursor.Allocate(Height);
            var fieldRect = rect;
            fieldRect.width -= CheatGui.lineHeight;

            text = GUI.TextField(fieldRect, Text, CheatGui.textFieldStyle);

            var clearRect = rect;
            clearRect.x = fieldRect.x + fieldRect.width;
            clearRect.width = CheatGui.lineHeight;

            if(GUI.Button(clearRect, "x", CheatGui.buttonStyle))
                text = "";
        }
    }
}
