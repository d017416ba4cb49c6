// Stand-in for IMGUI: GUI, GUIUtility, Event and EventType. Nothing is drawn; a control reports a click or an edit only when the host or a test asked for one through GUIStandIn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        DragExited = 15,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21
    }

    public class Event
    {
        private static Event s_Current = new Event { type = EventType.Repaint };

        /// <summary>The event being processed; the host sets it before calling OnGUI (a Repaint event by default).</summary>
        public static Event current
        {
            get { return s_Current; }
            set { s_Current = value ?? new Event { type = EventType.Repaint }; }
        }

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public bool command { get; set; }

        public void Use()
        {
            type = EventType.Used;
        }
    }

    /// <summary>
    /// The stand-in's own hook, not Unity API: the host or a test names the control to act on in the next OnGUI passes.
    /// A click is taken by the first enabled button, toggle or toolbar entry whose text equals it; typed text by the first
    /// text field or area that shows the given current text.
    /// </summary>
    public static class GUIStandIn
    {
        private static readonly List<string> _clicks = new List<string>();
        private static readonly List<KeyValuePair<string, string>> _edits = new List<KeyValuePair<string, string>>();

        public static void Click(string controlText)
        {
            _clicks.Add(controlText ?? "");
        }

        public static void Type(string currentText, string newText)
        {
            _edits.Add(new KeyValuePair<string, string>(currentText ?? "", newText ?? ""));
        }

        public static void Clear()
        {
            _clicks.Clear();
            _edits.Clear();
        }

        internal static bool TakeClick(string controlText)
        {
            return _clicks.Remove(controlText ?? "");
        }

        internal static bool TakeEdit(string currentText, out string newText)
        {
            int index = _edits.FindIndex(e => e.Key == (currentText ?? ""));
            newText = index >= 0 ? _edits[index].Value : currentText;
            if (index >= 0)
                _edits.RemoveAt(index);
            return index >= 0;
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string here; Unity reads and writes the operating system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GUI
    {
        private static GUISkin s_Skin;
        private static GUISkin s_DefaultSkin;
        private static readonly Stack<Vector2> s_ScrollViews = new Stack<Vector2>();

        /// <summary>The skin in use; setting null restores the built-in default skin.</summary>
        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                {
                    if (s_DefaultSkin == null)
                    {
                        s_DefaultSkin = ScriptableObject.CreateInstance<GUISkin>();
                        s_DefaultSkin.name = "GameSkin";
                    }
                    s_Skin = s_DefaultSkin;
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static string tooltip { get; set; } = "";

        /// <summary>
        /// Draws nothing, while Unity draws the label during Repaint; the same holds for Box and
        /// DrawTexture below.
        /// </summary>
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }

        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }

        public static bool Button(Rect position, string text) => Button(position, text, skin.button);
        public static bool Button(Rect position, GUIContent content) => Button(position, content, skin.button);
        /// <summary>
        /// Position and style are ignored here: the result depends only on a queued click whose
        /// text matches, whereas Unity hit-tests the mouse in Event.current against position.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style) => Clicked(text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Clicked(content?.text);

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, text, skin.toggle);
        public static bool Toggle(Rect position, bool value, GUIContent content) => Toggle(position, value, content, skin.toggle);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Clicked(text) ? !value : value;
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) => Clicked(content?.text) ? !value : value;

        public static int Toolbar(Rect position, int selected, string[] texts) => Toolbar(position, selected, texts, skin.button);

        public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                // Entries are checked in order, and the first with a queued click is returned;
                // clicks queued for later entries stay queued. Unity picks the entry under the
                // mouse.
                if (Clicked(texts[i]))
                    return i;
            }
            return selected;
        }

        public static string TextField(Rect position, string text) => Edited(text);
        public static string TextField(Rect position, string text, int maxLength) => Limit(Edited(text), maxLength);
        public static string TextField(Rect position, string text, GUIStyle style) => Edited(text);
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => Limit(Edited(text), maxLength);

        public static string TextArea(Rect position, string text) => Edited(text);
        public static string TextArea(Rect position, string text, int maxLength) => Limit(Edited(text), maxLength);
        public static string TextArea(Rect position, string text, GUIStyle style) => Edited(text);
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) => Limit(Edited(text), maxLength);

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return HorizontalSlider(position, value, leftValue, rightValue, skin.horizontalSlider, skin.horizontalSliderThumb);
        }

        /// <summary>No dragging: the value comes back clamped to the slider's range.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return BeginScrollView(position, scrollPosition, viewRect, false, false);
        }

        /// <summary>The scroll position comes back clamped to what the content allows.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0, Mathf.Max(0, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0, Mathf.Max(0, viewRect.height - position.height));
            s_ScrollViews.Push(scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            EndScrollView(true);
        }

        /// <summary>
        /// handleScrollWheel is ignored, so the wheel never moves the view; in Unity it lets the
        /// view scroll on wheel events.
        /// </summary>
        public static void EndScrollView(bool handleScrollWheel)
        {
            if (s_ScrollViews.Count == 0)
            {
                Debug.LogError("You are popping more GUIClips than you are pushing. Make sure they are balanced.");
                return;
            }
            s_ScrollViews.Pop();
        }

        private static bool Clicked(string text)
        {
            // With GUI.enabled false the click is not taken and stays queued for a later pass.
            if (!enabled || !GUIStandIn.TakeClick(text))
                return false;
            changed = true;
            return true;
        }

        private static string Edited(string text)
        {
            if (!enabled || !GUIStandIn.TakeEdit(text, out string newText))
                return text;
            changed = true;
            return newText;
        }

        private static string Limit(string text, int maxLength)
        {
            return maxLength > 0 && text != null && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }
}
