// Stand-in for the IMGUI style types: GUIStyle, GUIStyleState, GUIContent, GUISkin, RectOffset and the text enums; sizes are measured with a fixed-width font model.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum ImagePosition
    {
        ImageLeft = 0,
        ImageAbove = 1,
        ImageOnly = 2,
        TextOnly = 3
    }

    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int horizontal => left + right;
        public int vertical => top + bottom;

        public Rect Add(Rect rect)
        {
            return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical);
        }

        public Rect Remove(Rect rect)
        {
            return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical);
        }

        public override string ToString()
        {
            return $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
        }
    }

    [Serializable]
    public class GUIContent
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Texture m_Image;
        [SerializeField] private string m_Tooltip = string.Empty;

        public static GUIContent none = new GUIContent("");

        public GUIContent() { }
        public GUIContent(string text) : this(text, null, string.Empty) { }
        public GUIContent(Texture image) : this(string.Empty, image, string.Empty) { }
        public GUIContent(string text, Texture image) : this(text, image, string.Empty) { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public GUIContent(GUIContent src)
        {
            text = src.m_Text;
            image = src.m_Image;
            tooltip = src.m_Tooltip;
        }

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Texture image { get { return m_Image; } set { m_Image = value; } }
        public string tooltip { get { return m_Tooltip; } set { m_Tooltip = value ?? string.Empty; } }
    }

    [Serializable]
    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy()
        {
            return new GUIStyleState { background = background, textColor = textColor };
        }
    }

    [Serializable]
    public sealed class GUIStyle
    {
        /// <summary>Font size used when fontSize is 0, as with Unity's default font.</summary>
        private const int DefaultFontSize = 13;

        public static GUIStyle none => new GUIStyle();

        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null)
                return;
            name = other.name;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            onFocused = other.onFocused.Copy();
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            overflow = new RectOffset(other.overflow.left, other.overflow.right, other.overflow.top, other.overflow.bottom);
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            imagePosition = other.imagePosition;
            contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
        }

        public static implicit operator GUIStyle(string str)
        {
            return GUI.skin.GetStyle(str);
        }

        /// <summary>Height of one text line: the font size times 1.2, rounded up.</summary>
        public float lineHeight => Mathf.Ceil((fontSize > 0 ? fontSize : DefaultFontSize) * 1.2f);

        /// <summary>Width of a character: half the font size (the stand-in's fixed-width font model).</summary>
        private float CharWidth => (fontSize > 0 ? fontSize : DefaultFontSize) * 0.5f;

        private static string[] Lines(GUIContent content)
        {
            return (content?.text ?? "").Replace("\r\n", "\n").Split('\n');
        }

        /// <summary>
        /// Unlike Unity, which measures the real font's glyphs, width is the longest line's
        /// character count times half the font size. For "Hi" at the default size 13 with no
        /// padding, width is 2 * 6.5 = 13 and height is one line of Ceil(15.6) = 16.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float width = 0;
            var lines = Lines(content);
            foreach (var line in lines)
                width = Mathf.Max(width, line.Length * CharWidth);
            float height = lines.Length * lineHeight;
            if (content?.image != null && imagePosition != ImagePosition.TextOnly)
            {
                width += content.image.width;
                height = Mathf.Max(height, content.image.height);
            }
            return new Vector2(
                fixedWidth > 0 ? fixedWidth : width + padding.horizontal,
                fixedHeight > 0 ? fixedHeight : height + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0)
                return fixedHeight;
            int lineCount = 0;
            float textWidth = Mathf.Max(1f, width - padding.horizontal);
            foreach (var line in Lines(content))
            {
                // Wrapping here counts lines by width alone, not at word breaks as Unity does. For
                // a 30-character line at size 13 (195 wide) in a width of 100 with padding 3+3,
                // textWidth is 94, giving Ceil(2.07) = 3 lines.
                if (wordWrap)
                    lineCount += Mathf.Max(1, Mathf.CeilToInt(line.Length * CharWidth / textWidth));
                else
                    lineCount++;
            }
            return lineCount * lineHeight + padding.vertical;
        }

        public override string ToString()
        {
            return $"GUIStyle '{name}'";
        }
    }

    /// <summary>A set of named styles. The built-in ones exist from the start; lookups ignore case, as in Unity.</summary>
    [Serializable]
    public sealed class GUISkin : ScriptableObject
    {
        private readonly Dictionary<string, GUIStyle> _styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public Font font { get; set; }

        public GUISkin()
        {
            foreach (var styleName in new[]
                     {
                         "box", "button", "toggle", "label", "textField", "textArea", "window",
                         "horizontalSlider", "horizontalSliderThumb", "verticalSlider", "verticalSliderThumb",
                         "horizontalScrollbar", "horizontalScrollbarThumb", "horizontalScrollbarLeftButton", "horizontalScrollbarRightButton",
                         "verticalScrollbar", "verticalScrollbarThumb", "verticalScrollbarUpButton", "verticalScrollbarDownButton",
                         "scrollView"
                     })
            {
                _styles[styleName] = new GUIStyle { name = styleName };
            }
            _styles["label"].wordWrap = true;
            _styles["textArea"].wordWrap = true;
            _styles["label"].padding = new RectOffset(2, 2, 1, 2);
            _styles["button"].padding = new RectOffset(6, 6, 3, 3);
            _styles["button"].alignment = TextAnchor.MiddleCenter;
            _styles["box"].alignment = TextAnchor.UpperCenter;
            _styles["textField"].padding = new RectOffset(3, 3, 3, 3);
            _styles["textArea"].padding = new RectOffset(3, 3, 3, 3);
        }

        private GUIStyle Get(string styleName) => _styles[styleName];
        private void Set(string styleName, GUIStyle style) => _styles[styleName] = style ?? new GUIStyle { name = styleName };

        public GUIStyle box { get => Get("box"); set => Set("box", value); }
        public GUIStyle button { get => Get("button"); set => Set("button", value); }
        public GUIStyle toggle { get => Get("toggle"); set => Set("toggle", value); }
        public GUIStyle label { get => Get("label"); set => Set("label", value); }
        public GUIStyle textField { get => Get("textField"); set => Set("textField", value); }
        public GUIStyle textArea { get => Get("textArea"); set => Set("textArea", value); }
        public GUIStyle window { get => Get("window"); set => Set("window", value); }
        public GUIStyle horizontalSlider { get => Get("horizontalSlider"); set => Set("horizontalSlider", value); }
        public GUIStyle horizontalSliderThumb { get => Get("horizontalSliderThumb"); set => Set("horizontalSliderThumb", value); }
        public GUIStyle verticalSlider { get => Get("verticalSlider"); set => Set("verticalSlider", value); }
        public GUIStyle verticalSliderThumb { get => Get("verticalSliderThumb"); set => Set("verticalSliderThumb", value); }
        public GUIStyle horizontalScrollbar { get => Get("horizontalScrollbar"); set => Set("horizontalScrollbar", value); }
        public GUIStyle horizontalScrollbarThumb { get => Get("horizontalScrollbarThumb"); set => Set("horizontalScrollbarThumb", value); }
        public GUIStyle horizontalScrollbarLeftButton { get => Get("horizontalScrollbarLeftButton"); set => Set("horizontalScrollbarLeftButton", value); }
        public GUIStyle horizontalScrollbarRightButton { get => Get("horizontalScrollbarRightButton"); set => Set("horizontalScrollbarRightButton", value); }
        public GUIStyle verticalScrollbar { get => Get("verticalScrollbar"); set => Set("verticalScrollbar", value); }
        public GUIStyle verticalScrollbarThumb { get => Get("verticalScrollbarThumb"); set => Set("verticalScrollbarThumb", value); }
        public GUIStyle verticalScrollbarUpButton { get => Get("verticalScrollbarUpButton"); set => Set("verticalScrollbarUpButton", value); }
        public GUIStyle verticalScrollbarDownButton { get => Get("verticalScrollbarDownButton"); set => Set("verticalScrollbarDownButton", value); }
        public GUIStyle scrollView { get => Get("scrollView"); set => Set("scrollView", value); }

        public GUIStyle FindStyle(string styleName)
        {
            if (styleName == null)
                return null;
            if (_styles.TryGetValue(styleName, out var style))
                return style;
            foreach (var custom in customStyles)
            {
                if (custom != null && string.Equals(custom.name, styleName, StringComparison.OrdinalIgnoreCase))
                    return custom;
            }
            return null;
        }

        /// <summary>As in Unity, a missing style is warned about and an empty style is returned.</summary>
        public GUIStyle GetStyle(string styleName)
        {
            var style = FindStyle(styleName);
            if (style != null)
                return style;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle();
        }
    }
}
