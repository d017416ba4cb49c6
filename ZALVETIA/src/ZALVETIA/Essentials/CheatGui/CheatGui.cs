/*
 * Runtime debug overlay built on Unity's immediate-mode GUI. It is a singleton component that,
 * once enabled in a debug build, draws a full-screen panel with a Components tab and a Log tab,
 * plus a column of side buttons for closing, scrolling, refreshing and fading. A static handler
 * attached at subsystem registration turns each message Unity reports through
 * Application.logMessageReceived into an entry in CheatGuiLogPanel.Log, so the log fills even
 * while the overlay is off. Each OnGUI call rebuilds the shared static GUIStyles when the screen
 * size or fade changes, then hands a Cursor and a mask rectangle to the active panel's Draw. The
 * static widget helpers (Label, InputField, Toggle, Slider, RadioGroup, EnumSelection and others)
 * take rows from that cursor and rely on those styles having been built first; they draw only on a
 * render pass and only where the row overlaps the active panel's screen area, and they return the
 * edited value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ZALVETIA.Essentials.CheatGui
{
    /// <summary>
    /// Cheat GUI to edit settings and call methods at runtime.
    ///
    /// This needs to be added to a game object in the scene.
    /// </summary>
    /// <remarks>
    /// Note: This uses Unity's IMGUI so it is slow and not optimized for
    /// speed. It may cause more fluctuations in framerate and memory
    /// consumption in between frames.
    /// </remarks>
    public class CheatGui : SingletonInitializationBehaviour<CheatGui>
    {
        /// <summary>
        /// Minimum finger travel, in centimetres, before a touch counts as a scroll in
        /// TouchScrollView. The pixel distance is divided by dots per centimetre, so the threshold
        /// has the same physical size on any screen. DrawAlphaButtons also reuses this constant's
        /// value, 0.3, as the faded alpha.
        /// </summary>
        private const float TouchScrollEpsilonCm = 0.3f;
        /// <summary>
        /// Only two distinct values exist here: Header_2 shares Header's value, and every other
        /// alias shares Text's value. Label therefore treats Header_2 exactly like Header, and
        /// treats all the other aliases like Text.
        /// </summary>
        public enum CheatGUILabelStyle
        {
            Header = 0,
            Text,
            Header_2 = Header, Light_CenterRight = Text, Metrics = Text, DateTime = Text, MiniLabel = Text,
        }

        // ********************************* Fields *********************************
        private int scrollFinger = -1;

        public float mouseWheelFactor = 10;
        public float dragFactor = 1;

        /// <summary>
        /// Overlay opacity, switched between 1 and 0.3 by DrawAlphaButtons. UpdateStyling uses it
        /// unchanged for the background textures and derives a less faded alpha for text from it.
        /// </summary>
        [Tooltip(
            "If true the log is visible.\nIf false the log is still being captured but not currently shown.")]
        private float alpha = 1f;

        /// <summary>
        /// These indices follow the order of the names passed to GUI.Toolbar in ShowGui, with
        /// "Components" first and "Log" second, so changing either list means changing both.
        /// </summary>
        private const int componentPanelIndex = 0;
        private const int logPanelIndex = 1;

        /// <summary>
        /// Both panels are created in Awake. From then on currentPanel refers to one of them,
        /// starting with the component panel.
        /// </summary>
        private CheatGuiComponentPanel componentPanel = null;
        private CheatGuiLogPanel logPanel = null;
        private ICheatGuiTabPanel currentPanel = null;
        /// <summary>
        /// Last toolbar selection. ShowGui compares each new selection with it and switches
        /// currentPanel only when they differ.
        /// </summary>
        private int tabIndex = 0;

        /// <summary>
        /// Touch-scroll state that lives across frames and is passed by reference into the active
        /// panel's Draw. It holds the finger position last used for scrolling and whether the
        /// current drag has already passed the scroll threshold; scrollFinger keeps the tracked
        /// fingerId, or -1 when no finger is tracked.
        /// </summary>
        private Vector2 scrollStartPosition = new Vector2(0, 0);
        /// <summary>
        /// ShowGui clears this whenever no finger touches the screen, so each new touch has to pass
        /// the threshold again before it scrolls.
        /// </summary>
        private bool fingerScrolled = false;

        /// <summary>
        /// Cached skin, filled lazily by CheatGUISkin.
        /// </summary>
        private static GUISkin _cheatGUISkin = null;

        // general
        public List<string> cheatableGameObjectTags = null;

        // scaling
        private int width = 0;
        /// <summary>
        /// Screen size the styles were last built for, together with width. Both start at 0, so the
        /// first OnGUI always sees a mismatch and rebuilds.
        /// </summary>
        private int height = 0;

        // styles
        public static GUIStyle labelStyle;

        // styles - box
        private GUIStyle background;

        // styles - component box
        private static GUIStyle componentBackground = null;

        // styles - inputfield
        public static GUIStyle textFieldStyle;

        // styles - areafield
        public static GUIStyle textAreaStyle;

        // styles - button
        public static GUIStyle buttonStyle;
        /// <summary>
        /// A separate instance from buttonStyle, so the temporary alignment change that Button
        /// makes to buttonStyle does not reach it.
        /// </summary>
        public static GUIStyle toolbarStyle;

        // styles - toggle
        public static GUIStyle toggleStyle;
        /// <summary>
        /// Used by RadioGroup for each option in place of toggleSize's usual toggleStyle.
        /// </summary>
        public static GUIStyle radioGroupToggleStyle;

        // styles - scrollbars
        public static GUIStyle verticalScrollbarStyle;
        /// <summary>
        /// The four scrollbar styles are placed into GUI.skin by ShowGui only while the active
        /// panel draws.
        /// </summary>
        public static GUIStyle verticalScrollbarThumbStyle;
        public static GUIStyle horizontalScrollbarStyle;
        public static GUIStyle horizontalScrollbarThumbStyle;

        // styles - log
        public static GUIStyle logStyle;

        /// <summary>
        /// Copied from labelStyle in UpdateStyling, with dark text at the text alpha.
        /// </summary>
        public static GUIStyle argumentsHeaderStyle;

        // styles - slider
        public static GUIStyle sliderStyle;
        /// <summary>
        /// The slider track and the handle both use toggleSize as their fixed height, and the
        /// handle also uses it as its width, which makes it square.
        /// </summary>
        public static GUIStyle sliderHandleStyle;

        // Style for header labels (e.g. Methods, Properties and Fields)
        public static GUIStyle headerStyle = null;

        /// <summary>
        /// Used by DrawFieldName and EnumSelection for the field name in the left column.
        /// </summary>
        public static GUIStyle propertyHeaderStyle = null;

        /// <summary>
        /// Used by EnumSelection to show the enum's current value.
        /// </summary>
        public static GUIStyle propertyStyle = null;

        /// <summary>
        /// Box style with a mid-grey 1x1 background at the overlay alpha.
        /// </summary>
        public static GUIStyle listItemDarkening = null;

        /// <summary>
        /// Set after the first OnGUI has built the styles.
        /// </summary>
        private bool initialized;

        // styles - texture
        private static Texture2D square1x1;

        // Font size in pixels for skin element
        private int HEADER_FONT_SIZE => Mathf.CeilToInt(15 * CheatGui.ScaleFactor);
        /// <summary>
        /// Font sizes in pixels scale with ScaleFactor and are rounded up. At ScaleFactor 1.5, 13
        /// becomes 19.5 and then 20, and 15 becomes 22.5 and then 23.
        /// </summary>
        private int LABEL_FONT_SIZE => Mathf.CeilToInt(13 * CheatGui.ScaleFactor);
        private int LABEL_HEADER_FONT_SIZE => Mathf.CeilToInt(15 * CheatGui.ScaleFactor);
        private int LOG_FONT_SIZE => Mathf.CeilToInt(13 * CheatGui.ScaleFactor);
        private int TEXTINPUT_FONT_SIZE => Mathf.CeilToInt(13 * CheatGui.ScaleFactor);


        /// <summary>
        /// Read by IsVisibleInScrollView to get the active panel's screen rectangle and scroll
        /// position.
        /// </summary>
        internal ICheatGuiTabPanel CurrentPanel => currentPanel;
        
        // calculations
        public static float scrollBarSize => 40 * ScaleFactor;
        /// <summary>
        /// Row heights scale with DPI. At ScaleFactor 1, lineHeight is 22 and buttonHeight and
        /// toggleSize are both 33; at ScaleFactor 2 they are 44, 66 and 66.
        /// </summary>
        public static float lineHeight => 22 * ScaleFactor;
        public static float buttonHeight => lineHeight*1.5f;
        public static float toggleSize => buttonHeight;
        
        // spacings
        public static float boxSpacing => 3 * ScaleFactor;
        /// <summary>
        /// Rounded up to whole pixels, so at ScaleFactor 1.2 the 3.6 becomes 4.
        /// </summary>
        public int argumentTextFieldSpacing => Mathf.CeilToInt(3 * ScaleFactor);

        /// <summary>
        /// Width of each of the two buttons in EnumSelection: 44 at ScaleFactor 1.
        /// </summary>
        public float nextEnumValueButtonWidth => 2.0f * lineHeight;

        /// <summary>
        /// At ScaleFactor 1, the spacing between components is (22 + 3) / 2 = 12.5 and the spacing
        /// between fields is 11.
        /// </summary>
        internal static float SPACE_INBETWEEN_COMPONENTS => (lineHeight + boxSpacing) / 2f;
        internal static float SPACE_INBETWEEN_FIELDS_PROPERTIES => lineHeight / 2f;

        /// <summary>
        /// Gets the fold out prefix for methods and component names
        /// </summary>
        /// <param name="isFoldedOut"></param>
        /// <returns></returns>
        public static string GetFoldoutPrefix(bool isFoldedOut)
        {
            // A right-pointing triangle marks a collapsed entry and a down-pointing one an
            // expanded entry. Foldout joins the prefix to the label with a tab.
            if (isFoldedOut == false)
            {
                return "►";
            }

            return "▼";
        }

        /// <summary>
        /// Returns a valid GUISkin for the cheat GUI. If the custom skin could not be found it will
        /// try look for a default skin and return that. If no default skin is found it will return
        /// Unity's default skin. Please note that Unity's default skin produces a lot of allocations
        /// which could affect performance, therefore it usually does not make sense to not use a
        /// custom skin
        /// </summary>
        public static GUISkin CheatGUISkin
        {
            get
            {
                // The Resources load is retried on every access for as long as no skin is found,
                // because the cache stays null.
                if (_cheatGUISkin == null)
                {
                    // Resources.Load finds the skin only if a GUISkin asset named "CheatGuiSkin"
                    // sits under a Resources folder.
                    _cheatGUISkin = Resources.Load<GUISkin>("CheatGuiSkin");
                }

                if (_cheatGUISkin != null)
                {
                    return _cheatGUISkin;
                }

                // Falls back to Unity's active skin. Unity allows GUI.skin to be read only during
                // OnGUI, which is why the styles are first built there.
                return GUI.skin;
            }
        }

        /// <summary>
        /// Gets the specified <see cref="GUIStyle"/> from the cheat GUI's <see cref="GUISkin"/>.
        /// </summary>
        /// <param name="name">The name of the style.</param>
        /// <returns>The specified <see cref="GUIStyle"/>.</returns>
        public static GUIStyle GetStyle(string name)
        {
            // Looks the style up by name in whichever skin CheatGUISkin returned.
            return CheatGUISkin.GetStyle(name);
        }

        /// <summary>
        /// Stays null until UpdateStyling has run during the first OnGUI.
        /// </summary>
        public static GUIStyle ComponentBackground => componentBackground;

        /// <summary>
        /// Gets a scale factor for GUI based on DPI setting, basing on 128 dpi as a normed value
        /// because we have extended the base DPI unity uses from 72 dpi to 128 dpi.
        /// </summary>
        /// <value>The scale factor.</value>
        public static float ScaleFactor
        {
            get
            {
                // Normalises the DPI reported by ScreenDimension.GetDefaultDPI to 128. A device
                // reporting 256 gives 2.0 and doubles every scaled size, while 128 gives 1.0.
                return ScreenDimension.GetDefaultDPI() / 128f;
            }
        }

        /// <summary>
        /// SubsystemRegistration runs before the first scene loads, so the handler is attached
        /// before any CheatGui object exists and startup messages are captured too. Because the
        /// handler is static, capturing does not depend on the component being enabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void InitializeLogging()
        {
            Application.logMessageReceived += SniffUnityDebugLog;
            // This message already passes through SniffUnityDebugLog, because the handler was
            // attached on the line above.
            Debug.Log(Time.frameCount + " Registered CheatGui log callback.");
        }

        /// <summary>
        /// Initialization function.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The component panel gets this instance, while the log panel is built without one.
            componentPanel = new CheatGuiComponentPanel(this);
            logPanel = new CheatGuiLogPanel();
            // The Components tab starts selected, matching tabIndex 0.
            currentPanel = componentPanel;

            // define a texture playground in code.
            // we could load an existing resource instead,
            // but you can also draw directly into its pixel data
            square1x1 = new Texture2D(1, 1);
            // SetPixel only changes the CPU-side copy; Apply uploads the white pixel to the GPU.
            square1x1.SetPixel(0,0,Color.white);
            square1x1.Apply();

            // default off
            enabled = false;

            // Logs the name of the active quality level, looked up by its index in
            // QualitySettings.names.
            Debug.Log("Quality Setting: " +
                      QualitySettings.names[QualitySettings.GetQualityLevel()] + ""
            );

            // Paired with the removal in OnDestroy.
            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        }

        protected void OnDestroy()
        {
            base.OnDestroy();
            // sceneLoaded is a static event. Without this removal it would keep a reference to
            // this destroyed component and keep calling its handler.
            SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
        }

        private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            // Does nothing unless DoesSingletonInstanceExist(false) reports a singleton instance.
            if (!DoesSingletonInstanceExist(false))
            {
                return;
            }

            // Rescans only while the overlay is shown. When it is off, OnDisableEx has cleared the
            // list, and OnEnableEx rescans on the next enable.
            if (enabled)
            {
                FindCheatableComponents();
            }
        }

        /// <summary>
        /// Updates dimensions of the cheat gui, if it got resized (i.e. on mobile)
        /// </summary>
        private void UpdateScreenDimensions()
        {
            // Caches the size that OnGUI compares against. The styles are then rebuilt, which also
            // picks up any change in ScaleFactor since the last build.
            width = Screen.width;
            height = Screen.height;

            UpdateStyling();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Outside a debug build, enabling logs an error and turns the component off again
            // before any scan or cursor hook happens. Removing delegates that were never added has
            // no effect in C#, so the matching removals on disable change nothing.
            if (!Config_Essentials.DebugBuild)
            {
                Debug.LogError("CheatGui enabled without debug build!");
                enabled = false;
                return;
            }
            
            FindCheatableComponents();
            // Both evaluation hooks receive a function that returns true. While the overlay is
            // enabled, it therefore votes for the hardware cursor to be unlocked and visible; how
            // Config_Essentials combines the votes is up to that class.
            Config_Essentials.mouseHardwareCursorForceUnlockedEval += CheatGuiForceMouseCursorActiveEvalFunc;
            Config_Essentials.mouseHardwareCursorVisibleEval += CheatGuiForceMouseCursorActiveEvalFunc;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            // Drops the scanned components while the overlay is hidden; OnEnableEx scans again.
            componentPanel.ClearCheatableComponents();
            
            Config_Essentials.mouseHardwareCursorForceUnlockedEval -=
                CheatGuiForceMouseCursorActiveEvalFunc;
            Config_Essentials.mouseHardwareCursorVisibleEval -=
                CheatGuiForceMouseCursorActiveEvalFunc;
        }

        /// <summary>
        /// Shared by enable, scene loads and the Refresh button. It passes the inspector's tag list
        /// on to the component panel unchanged.
        /// </summary>
        public void FindCheatableComponents()
        {
            componentPanel.FindCheatableComponents(cheatableGameObjectTags);
        }

        /// <summary>
        /// Returns true unconditionally. Adding or removing this delegate is what actually switches
        /// the cursor override.
        /// </summary>
        private bool CheatGuiForceMouseCursorActiveEvalFunc()
        {
            return true;
        }

        /// <summary>
        /// Renders the debug GUI on screen.
        /// </summary>
        private void OnGUI()
        {
            // Styles are built lazily on the first OnGUI, because GetStyle may fall back to
            // GUI.skin, which can only be read inside OnGUI.
            if (!initialized)
            {
                UpdateStyling();
                initialized = true;
            }

            // check if gui needs resizing
            if (Screen.width != width || Screen.height != height)
            {
                // On the first frame width and height are still 0, so this also runs right after
                // the initial UpdateStyling and builds the styles a second time.
                UpdateScreenDimensions();
            }

            // The panel is drawn first and the side buttons after it, so IMGUI paints the buttons
            // on top of the full-screen background.
            ShowGui();
            // The side buttons form a column at the right edge, 10% of the screen wide and 10%
            // high, with slots buttonHeight + 2 apart. On 1920x1080 that gives 192x108 buttons
            // with offset 110: close at y 0, alpha at 130, up at 280, down at 390 and refresh at
            // 610.
            var buttonWidth = OptionsButtonWidth();
            float buttonHeight = Screen.height * 0.1f;
            float buttonOffset = buttonHeight + 2;

            if (GUI.Button(new Rect(Screen.width - buttonWidth, 0, buttonWidth, buttonHeight), "x",
                buttonStyle))
            {
                // Turning the component off stops OnGUI and runs OnDisableEx, which clears the
                // components and releases the cursor hooks.
                enabled = false;
            }

            if (
                GUI.Button(
                    new Rect(Screen.width - buttonWidth, 20 + 40 + 2 * buttonOffset,
                        buttonWidth, buttonHeight),
                    "↑", buttonStyle))
            {
                // Scrolling is delegated to whichever panel is active, for both this button and
                // the one below.
                ScrollToTop();
            }

            if (
                GUI.Button(
                    new Rect(Screen.width - buttonWidth, 20 + 40 + 3 * buttonOffset,
                        buttonWidth, buttonHeight),
                    "↓", buttonStyle))
            {
                ScrollToBottom();
            }

            if (
                GUI.Button(
                    new Rect(Screen.width - buttonWidth, 20 + 40 + 5 * buttonOffset,
                        buttonWidth, buttonHeight),
                    "Refresh", buttonStyle))
            {
                // Rescans with the same tag list that is used on enable.
                FindCheatableComponents();
            }

            // The fade toggle slot sits between the close button and the scroll buttons.
            DrawAlphaButtons(buttonWidth, buttonHeight, buttonOffset);
        }

        /// <summary>
        /// Gives the left third of the row to the field name and shrinks the rectangle by reference
        /// to the remainder. A 300-wide row gets a 99-wide name label, and the control starts 99
        /// further right with width 201. A null or whitespace name leaves the rectangle untouched,
        /// so the control keeps the full width.
        /// </summary>
        private static void DrawFieldName(ref Rect rectangle, string fieldName)
        {
            if (String.IsNullOrWhiteSpace(fieldName))
            {
                return;
            }

            float fieldNameWidth = rectangle.width * 0.33f;
            GUI.Label(
                new Rect(rectangle.x, rectangle.y, fieldNameWidth, rectangle.height),
                fieldName, propertyHeaderStyle);
            rectangle.x += fieldNameWidth;
            rectangle.width -= fieldNameWidth;
        }

        /// <summary>
        /// Already scaled, because lineHeight includes ScaleFactor.
        /// </summary>
        public static float ScaledPropertySpace => SPACE_INBETWEEN_FIELDS_PROPERTIES;

        /// <summary>
        /// Returns an unscaled space to allocate scaled with DPI
        /// </summary>
        /// <param name="unscaledSpace"></param>
        /// <returns></returns>
        public static float GetScaledSpace(float unscaledSpace)
        {
            // For example, 10 unscaled units at ScaleFactor 1.5 become 15.
            return unscaledSpace * ScaleFactor;
        }

        /// <summary>
        /// Takes the scaled amount of vertical space from the cursor without drawing anything.
        /// </summary>
        public static void Space(ref Cursor cursor, float unscaledSpace)
        {
            cursor.Allocate(GetScaledSpace(unscaledSpace));
        }

        public static void PropertySpace(ref Cursor cursor)
        {
            cursor.Allocate(ScaledPropertySpace);
        }

        private static float GetXFactor()
        {
            // Screen height relative to 1024: a 768-pixel-high screen gives 0.75.
            return Screen.height / 1024f;
        }

        /// <summary>
        /// Draws the Alpha Buttons on screen
        /// </summary>
        private void DrawAlphaButtons(float buttonWidth, float buttonHeight, float buttonHeightOffset)
        {
            // The toggle's state is derived from alpha rather than stored, so any alpha other than
            // 1 shows as on.
            bool toggleOn = alpha != 1;
            bool cachedToggleOn = toggleOn;
            toggleOn = GUI.Toggle(
                new Rect(Screen.width - buttonWidth, 1 * buttonHeightOffset + 20, buttonWidth, buttonHeight),
                toggleOn,
                "α", buttonStyle);
            // Styles are rebuilt only on a change, because each UpdateStyling call creates new
            // styles and new textures.
            if (cachedToggleOn != toggleOn)
            {
                if (toggleOn)
                {
                    // The faded alpha is the value of TouchScrollEpsilonCm, 0.3.
                    alpha = TouchScrollEpsilonCm;
                }
                else
                {
                    alpha = 1;
                }

                UpdateStyling();
            }
        }

        private float OptionsButtonWidth()
        {
            // The same 10% of screen width is used by the side buttons and subtracted in
            // GetPanelWidth.
            return Screen.width * 0.1f;
        }

        /// <summary>
        /// Rebuilds every shared static style from the chosen skin, with font sizes taken from
        /// ScaleFactor and colours from alpha. Widgets read these statics directly, so this has to
        /// run before the first widget draws.
        /// </summary>
        private void UpdateStyling()
        {
            // styles

            float realAlpha = 0;
            // Text alpha is softened by the formula 1 / ((1/a − 1)/4 + 1). At a = 1 it stays 1,
            // and at a = 0.3 it becomes 1 / (2.333/4 + 1) ≈ 0.63, so text stays readable while the
            // backgrounds drop to 0.3. The a > 0 guard avoids dividing by zero; at 0 the text
            // alpha stays 0.
            if (alpha > 0)
            {
                realAlpha = 1 / ((1 / alpha - 1) / 4 + 1);
            }

            labelStyle = new GUIStyle(GetStyle("Label"));
            labelStyle.fontSize = LABEL_FONT_SIZE;
            labelStyle.normal.textColor =
                new Color(0.1f, 0.1f, 0.1f, realAlpha);
            labelStyle.hover.textColor = labelStyle.normal.textColor;
            labelStyle.alignment = TextAnchor.MiddleLeft;
            labelStyle.wordWrap = false;

            var genericTransparentBox = GetStyle("Box");
            // This is the skin's own "Box" instance rather than a copy, so the font size assigned
            // here stays on the skin. The background, componentBackground and listItemDarkening
            // styles are copies made from it.
            genericTransparentBox.fontSize = LABEL_FONT_SIZE;

            // styles - box
            background = new GUIStyle(genericTransparentBox);
            background.alignment = TextAnchor.MiddleLeft;
            background.fontSize = HEADER_FONT_SIZE;
            background.normal.textColor = new Color(0.8f, 0.8f, 0.8f, realAlpha);
            background.hover.textColor = background.normal.textColor;
            // Backgrounds use the raw alpha, while text colours use realAlpha.
            background.normal.background =
                _CreateMonoColorTexture(new Color(0.2f, 0.2f, 0.2f, alpha));

            // Used by Foldout as the toggle style for header rows.
            componentBackground = new GUIStyle(genericTransparentBox); 
            componentBackground.alignment = TextAnchor.MiddleLeft;
            componentBackground.fontSize = HEADER_FONT_SIZE;
            componentBackground.normal.textColor = new Color(0.1f, 0.1f, 0.1f, realAlpha);
            componentBackground.hover.textColor = componentBackground.normal.textColor;
            componentBackground.normal.background =
                _CreateMonoColorTexture(new Color(0.5f, 0.5f, 0.5f, alpha));

            // styles - log
            logStyle = new GUIStyle(GetStyle("Label"));
            logStyle.fontSize = LOG_FONT_SIZE;
            logStyle.normal.textColor = new Color(0.7f, 0.7f, 0.7f, realAlpha);
            logStyle.hover.textColor =logStyle.normal.textColor;
            logStyle.wordWrap = false;
            logStyle.alignment = TextAnchor.UpperLeft;

            // styles - inputfield
            textFieldStyle = new GUIStyle(GetStyle("TextField"));
            textFieldStyle.alignment = TextAnchor.MiddleLeft;
            textFieldStyle.fontSize = TEXTINPUT_FONT_SIZE;
            textFieldStyle.wordWrap = false;

            textAreaStyle = new GUIStyle(GetStyle("TextArea"));
            textAreaStyle.alignment = TextAnchor.UpperLeft;
            textAreaStyle.fontSize = TEXTINPUT_FONT_SIZE;
            textAreaStyle.wordWrap = true;

            // styles - button
            buttonStyle = new GUIStyle(GetStyle("Button"));
            buttonStyle.fontSize = LABEL_FONT_SIZE;
            buttonStyle.normal.textColor =
                new Color(0.7f, 0.7f, 0.7f, realAlpha);
            // Pressed buttons show white text.
            buttonStyle.active.textColor = new Color(1.0f, 1.0f, 1.0f, realAlpha);
            
            // styles - toolbar
            toolbarStyle = new GUIStyle(GetStyle("Button"));
            toolbarStyle.fontSize = LABEL_FONT_SIZE;
            toolbarStyle.normal.textColor =
                new Color(0.7f, 0.7f, 0.7f, realAlpha);
            toolbarStyle.active.textColor = new Color(1.0f, 1.0f, 1.0f, realAlpha);

            // styles - radiogroup toggle
            radioGroupToggleStyle = new GUIStyle(GetStyle("RadioGroupToggle"));
            radioGroupToggleStyle.fontSize = LABEL_FONT_SIZE;
            radioGroupToggleStyle.normal.textColor =
                new Color(0.1f, 0.1f, 0.1f, realAlpha);
            radioGroupToggleStyle.active.textColor = new Color(
                0.1f, 0.1f, 0.1f, realAlpha);
            radioGroupToggleStyle.onNormal.textColor = new Color(
                0.1f, 0.1f, 0.1f, realAlpha);
            radioGroupToggleStyle.onActive.textColor = new Color(
                0.1f, 0.1f, 0.1f, realAlpha);
            // Stretching plus zeroed border, overflow and padding make the toggle fill exactly the
            // rectangle it is given.
            radioGroupToggleStyle.stretchHeight = true;
            radioGroupToggleStyle.stretchWidth = true;
            radioGroupToggleStyle.imagePosition = ImagePosition.ImageLeft;
            radioGroupToggleStyle.border = new RectOffset(0, 0, 0, 0);
            radioGroupToggleStyle.overflow = new RectOffset(0, 0, 0, 0);
            radioGroupToggleStyle.padding = new RectOffset(0, 0, 0, 0);

            // styles - toggle
            toggleStyle = new GUIStyle(GetStyle("Toggle"));
            toggleStyle.fontSize = LABEL_FONT_SIZE;
            toggleStyle.normal.textColor =
                new Color(0.1f, 0.1f, 0.1f, realAlpha);
            toggleStyle.active.textColor = new Color(
                0.1f, 0.1f, 0.1f, realAlpha);
            toggleStyle.onNormal.textColor = new Color(
                0.1f, 0.1f, 0.1f, realAlpha);
            toggleStyle.onActive.textColor = new Color(
                0.1f, 0.1f, 0.1f, realAlpha);
            toggleStyle.stretchHeight = true;
            toggleStyle.stretchWidth = true;
            toggleStyle.imagePosition = ImagePosition.ImageLeft;
            toggleStyle.border = new RectOffset(0, 0, 0, 0);
            toggleStyle.overflow = new RectOffset(0, 0, 0, 0);
            toggleStyle.padding = new RectOffset(0, 0, 0, 0);

            // styles - slider
            sliderStyle = new GUIStyle(GetStyle("HorizontalSlider"));

            // Matches the height that the Slider overloads take from the cursor.
            sliderStyle.fixedHeight = toggleSize;
            sliderStyle.alignment = TextAnchor.MiddleLeft;
            sliderStyle.overflow = new RectOffset(0, 0, 0, 0);
            sliderHandleStyle = new GUIStyle(GetStyle("HorizontalSliderThumb"));
            sliderHandleStyle.fixedHeight = toggleSize;
            sliderHandleStyle.fixedWidth = toggleSize;

            // styles - scrollbar
            verticalScrollbarStyle = new GUIStyle(GetStyle("VerticalScrollbar"));
            // The scrollbar thickness is scrollBarSize, 40 at ScaleFactor 1, which is also the
            // width ShowGui leaves free to the right of the cursor.
            verticalScrollbarStyle.fixedWidth = scrollBarSize;
            verticalScrollbarThumbStyle = new GUIStyle(GetStyle("VerticalScrollbarThumb"));
            verticalScrollbarThumbStyle.fixedWidth = scrollBarSize;

            horizontalScrollbarStyle = new GUIStyle(GetStyle("HorizontalScrollbar"));
            horizontalScrollbarStyle.fixedHeight = scrollBarSize;
            horizontalScrollbarThumbStyle = new GUIStyle(GetStyle("HorizontalScrollbarThumb"));
            horizontalScrollbarThumbStyle.fixedHeight = scrollBarSize;

            argumentsHeaderStyle = new GUIStyle(labelStyle);
            argumentsHeaderStyle.normal.textColor =
                new Color(0.1f, 0.1f, 0.1f, realAlpha);

            // Built from an empty GUIStyle rather than from the skin, so this style and the two
            // below it carry only what is set here and have no background.
            headerStyle = new GUIStyle();
            headerStyle.alignment = TextAnchor.MiddleLeft;
            headerStyle.normal.textColor = new Color(0.1f, 0.1f, 0.1f, realAlpha);
            headerStyle.fontSize = LABEL_HEADER_FONT_SIZE;
            headerStyle.fontStyle = FontStyle.Bold;
            headerStyle.clipping = TextClipping.Overflow;

            propertyHeaderStyle = new GUIStyle();
            propertyHeaderStyle.alignment = TextAnchor.MiddleLeft;
            propertyHeaderStyle.normal.textColor =
                new Color(0.1f, 0.1f, 0.1f, realAlpha);
            propertyHeaderStyle.fontSize = LABEL_FONT_SIZE;
            propertyHeaderStyle.clipping = TextClipping.Overflow;

            propertyStyle = new GUIStyle();
            propertyStyle.alignment = TextAnchor.MiddleLeft;
            propertyStyle.normal.textColor =
                new Color(0.1f, 0.1f, 0.1f, realAlpha);
            propertyStyle.fontSize = LABEL_FONT_SIZE;

            // The darkening background uses the raw alpha, like the other box styles.
            listItemDarkening = new GUIStyle(genericTransparentBox);
            listItemDarkening.normal.background =
                _CreateMonoColorTexture(new Color(0.45f, 0.45f, 0.45f, alpha));
        }

        /// <summary>
        /// Each captured message becomes a CachedLogEntry that starts with no cached text and a
        /// cached height of 0. It is appended to the static CheatGuiLogPanel.Log, which also works
        /// while no CheatGui instance exists.
        /// </summary>
        private static void SniffUnityDebugLog(string logMessage, string stackTrace,
            LogType logMessageType)
        {
            CachedLogEntry cle = new CachedLogEntry();
            cle.logMessage = logMessage;
            cle.stackTrace = stackTrace;
            cle.logMessageType = logMessageType;
            cle.cachedText = null;
            cle.cachedHeight = 0;
            CheatGuiLogPanel.Log.Add(cle);
        }

        /// <summary>
        /// Draws the controls for the cheatable properties and methods.
        /// </summary>
        private void ShowGui()
        {
            // Depth 0 for the whole overlay.
            GUI.depth = 0;
            // The oversized box covers the whole screen at any resolution.
            GUI.Box(new Rect(0, 0, 10000000, 10000000), GUIContent.none, background);

            float panelWidth = GetPanelWidth();
            Cursor cursor = new Cursor();
            cursor.y = 0;
            cursor.x = 0;
            // The cursor width leaves room for the vertical scrollbar inside the panel, and Indent
            // then insets the rows.
            cursor.width = panelWidth - scrollBarSize;
            cursor.Indent(3.0f);
            
            // GUI.Toolbar returns the clicked index, or the index it was given when nothing was
            // clicked.
            int tabSelected = GUI.Toolbar(cursor.Allocate(buttonHeight), tabIndex,
                new[] { "Components", "Log" }
            );
            if (tabSelected != tabIndex)
            {
                tabIndex = tabSelected;
                if (tabIndex == componentPanelIndex)
                {
                    currentPanel = componentPanel;
                }
                else if (tabIndex == logPanelIndex)
                {
                    currentPanel = logPanel;
                }
            }

            // touch scroll stop
            bool isTouching = Input.touchCount > 0;
            // Resets the drag flag as soon as all fingers are lifted.
            if (!isTouching)
            {
                fingerScrolled = false;
            }
            
            // The visible area starts below the toolbar row just taken from the cursor and runs to
            // the bottom of the screen. Its width is the full panel, including the scrollbar
            // strip.
            Rect maskRectangle = new Rect(
                cursor.x,
                cursor.y,
                panelWidth,
                Screen.height - cursor.y
            );

            // set custom scrollbars skin
            GUIStyle vsb = GUI.skin.verticalScrollbar;
            // The skin's scrollbar styles are saved, replaced for the panel's Draw and restored
            // afterwards, so other IMGUI code keeps its own look.
            GUIStyle vsbt = GUI.skin.verticalScrollbarThumb;
            GUIStyle hsb = GUI.skin.horizontalScrollbar;
            GUIStyle hsbt = GUI.skin.horizontalScrollbarThumb;
            var scrollbarTopStyle = GUI.skin.verticalScrollbarUpButton;
            var scrollbarBottomStyle = GUI.skin.verticalScrollbarDownButton;
            GUI.skin.verticalScrollbar = verticalScrollbarStyle;
            GUI.skin.verticalScrollbarThumb = verticalScrollbarThumbStyle;
            GUI.skin.horizontalScrollbar = horizontalScrollbarStyle;
            GUI.skin.horizontalScrollbarThumb = horizontalScrollbarThumbStyle;

            // The touch state passed by reference lives in fields, so a drag continues across
            // frames and across tab switches.
            cursor = currentPanel.Draw(cursor, maskRectangle,
                isTouching, ref scrollFinger, ref scrollStartPosition,
                ref fingerScrolled);
            GUI.skin.verticalScrollbar = vsb;
            GUI.skin.verticalScrollbarThumb = vsbt;
            GUI.skin.horizontalScrollbar = hsb;
            GUI.skin.horizontalScrollbarThumb = hsbt;

            cursor.Allocate(lineHeight);
        }

        /// <summary>
        /// Computes the optimal panel width based on screen width and options outside of the panel.
        /// 
        /// This will do the right thing for landscape and portrait views.
        /// </summary>
        /// <returns>The optimal panel size based on screen dimensions.</returns>
        private float GetPanelWidth()
        {
            // On a 1920-wide screen this gives 1920 − 192 − 10 = 1718.
            var optionsButtonwidth = OptionsButtonWidth();
            return Screen.width - optionsButtonwidth - 10;
        }

        /// <summary>
        /// Custom implementation of a scroll view which works for both touch and mouse on editor and
        /// device. Unity scroll views do not respond to touch while input drag because Unity does not
        /// change coordinates to Guis' system.
        /// </summary>
        /// <returns>The scroll position.</returns>
        /// <param name="scrollRect">Scroll area on screen (not content space).</param>
        /// <param name="scrollPos">Scroll position.</param>
        /// <param name="contentRect">Content are only for computation of sizes.</param>
        public static Vector2 TouchScrollView(Rect scrollRect, Vector2 scrollPos,
            Rect contentRect,
            ref int fingerID, ref Vector2 scrollStartFingerPos, ref bool scrolled)
        {
            // Opens a clipped scroll area in which content is drawn at contentRect coordinates.
            // The caller has to close it with GUI.EndScrollView. Mouse and scrollbar input change
            // scrollPos here, and touch movement is added on top of that below.
            scrollPos = GUI.BeginScrollView(scrollRect, scrollPos, contentRect, false, false);

            Touch[] touches = Input.touches;
            // With no touches at all, the drag flag resets.
            if (touches.Length == 0)
            {
                scrolled = false;
            }

            // Only one finger is tracked, identified by its fingerId; all other touches are
            // ignored.
            for (int i = 0; i < touches.Length; i++)
            {
                Touch aTouch = touches[i];
                Vector2 guiTouchPos = GetGUIPosition(aTouch);
                // A finger starts being tracked only when none is tracked yet and its touch begins
                // inside scrollRect.
                if (aTouch.phase == TouchPhase.Began && fingerID == -1)
                {
                    if (scrollRect.Contains(guiTouchPos))
                    {
                        fingerID = aTouch.fingerId;
                        scrollStartFingerPos = guiTouchPos;
                    }
                }
                else if (fingerID == aTouch.fingerId)
                {
                    Vector2 delta = guiTouchPos - scrollStartFingerPos;
                    // Until the threshold is passed, the distance is measured from where the touch
                    // began; once passed, each frame's movement is applied. At 50 dots per
                    // centimetre the threshold is 15 pixels, so moving 20 pixels (0.4 cm) starts
                    // the scroll.
                    if (scrolled || (delta.magnitude/ScreenDimension.GetDotsPerCentimeter() > TouchScrollEpsilonCm))
                    {
                        scrolled = true;
                        // The movement is inverted. A finger moving 20 pixels down in GUI space
                        // lowers scroll y by 20, so the content follows the finger.
                        delta *= -1;
                        scrollPos += delta;
                        // Moving the anchor means the next frame adds only new movement.
                        scrollStartFingerPos = guiTouchPos;
                    }

                    // Ending or cancelling the touch releases the finger. The drag flag is cleared
                    // only once no touches remain.
                    if (aTouch.phase == TouchPhase.Ended || aTouch.phase == TouchPhase.Canceled)
                    {
                        fingerID = -1;
                    }
                }
            }

            return scrollPos;
        }

        // ********************************* Scroll Helper Functions *********************************
        private void ScrollToBottom()
        {
            // Delegated to the active panel.
            currentPanel.ScrollToBottom();
        }

        /// <summary>
        /// Delegated to the active panel.
        /// </summary>
        private void ScrollToTop()
        {
            currentPanel.ScrollToTop();
        }

        /// <summary>
        /// Touch positions have their origin at the bottom left, while GUI positions start at the
        /// top left. On a 1080-high screen, a touch at y 1000 becomes GUI y 80.
        /// </summary>
        private static Vector2 GetGUIPosition(Touch aTouch)
        {
            var touchPos = aTouch.position;
            touchPos.y = Screen.height - touchPos.y;
            return touchPos;
        }

        /// <summary>
        /// Scales the touch's movement by the ratio of frame time to touch time. With 0.016 and
        /// 0.032 the movement is halved. A ratio of 0, NaN or infinity, which occurs when the touch
        /// time is 0, falls back to 1 and leaves the movement unchanged.
        /// </summary>
        private static Vector2 FixedTouchDelta(Touch aTouch)
        {
            // fix touch delta because it does not consider screen dpi
            float touchDelta = Time.deltaTime / aTouch.deltaTime;
            if (touchDelta == 0 || float.IsNaN(touchDelta) || float.IsInfinity(touchDelta))
            {
                touchDelta = 1;
            }

            return aTouch.deltaPosition * touchDelta;
        }

        /// <summary>
        /// Returns a single color texture
        /// </summary>
        /// <returns>The monochrome color texture.</returns>
        private static Texture2D _CreateMonoColorTexture(Color color)
        {
            // Each call allocates a new 1x1 texture.
            Color[] pix = new Color[] { color };

            Texture2D result = new Texture2D(1, 1);

            result.SetPixels(pix);
            result.Apply();

            return result;
        }

        /// <summary>
        /// Needs an existing singleton instance. It converts the content-space rectangle to screen
        /// space by subtracting the scroll position and then moving it up by its own height. A row
        /// at y 500 with height 30 and scroll y 400 becomes y 70 before being tested against the
        /// panel's screen rectangle.
        /// </summary>
        public static bool IsVisibleInScrollView(Rect rectangle)
        {
            var currentPanel = SingletonInitializationBehaviour<CheatGui>.instance.CurrentPanel;
            var screenRect = currentPanel.ScreenRect;
            rectangle.position -= currentPanel.ScrollPosition + Vector2.up * rectangle.height;
            return screenRect.Overlaps(rectangle);
        }

        /// <summary>
        /// Draws an Unity UGUI Foldout.
        /// </summary>
        /// <returns>The new foldout state.</returns>
        /// <param name="cursor">Cursor.</param>
        /// <param name="foldoutState">Current Foldout state.</param>
        public static bool Foldout(ref Cursor cursor, bool isRenderPass, bool foldoutState, string text)
        {
            // Takes a toggleSize-high row from the cursor.
            return Foldout(cursor.Allocate(toggleSize), isRenderPass, foldoutState, text);
        }
        
        /// <summary>
        /// If the given rectangle is shorter than toggleSize, the cursor supplies the shortfall and
        /// the rectangle grows to toggleSize; taller rectangles are kept as they are. A 20-high
        /// rectangle with toggleSize 33 takes 13 from the cursor and becomes 33 high.
        /// </summary>
        public static bool Foldout(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, bool foldoutState, string text)
        {
            float height = rectangle.height - toggleSize;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = toggleSize;
            }

            return Foldout(rectangle, isRenderPass, foldoutState, text);
        }

        private static bool Foldout(Rect rectangle, bool isRenderPass, bool foldoutState, string text)
        {
            // On a non-render pass, or when the row is off-screen, nothing is drawn and no input
            // is read. The state comes back unchanged, while the caller has still used up the
            // row's space.
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return foldoutState;
            }
            
            // The arrow prefix and a tab are placed before the caption on every call.
            text = GetFoldoutPrefix(foldoutState) + "\t" + text;

            foldoutState = GUI.Toggle(rectangle,
                foldoutState, text,
                ComponentBackground);
            return foldoutState;
        }

        /// <summary>
        /// Prints custom labels on screen.
        /// </summary>
        /// <param name="cursor">Cursor.</param>
        /// <param name="text">Text.</param>
        /// <param name="fieldName">(Optional) field name.</param>
        /// <param name="labelStyle">(Optional) Label style.</param>
        public static void Label(ref Cursor cursor, bool isRenderPass, string text, string fieldName = "",
            CheatGUILabelStyle labelStyle = CheatGUILabelStyle.Text)
        {
            // Takes a lineHeight-high row from the cursor.
            Label(cursor.Allocate(lineHeight), isRenderPass, text, fieldName, labelStyle);
        }
        
        public static void Label(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, string text, string fieldName = "",
            CheatGUILabelStyle labelStyle = CheatGUILabelStyle.Text)
        {
            // If the rectangle is shorter than lineHeight, the shortfall comes from the cursor and
            // the rectangle grows to lineHeight.
            float deltaHeight = rectangle.height - lineHeight;
            if (deltaHeight < 0)
            {
                cursor.Allocate(-deltaHeight);
                rectangle.height = lineHeight;
            }

            Label(rectangle, isRenderPass, text, fieldName, labelStyle);
        }

        private static void Label(Rect rectangle, bool isRenderPass, string text, string fieldName = "",
            CheatGUILabelStyle labelStyle = CheatGUILabelStyle.Text)
        {
            // Hidden or non-render passes draw nothing.
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return;
            }

            // Only the Header value, and so also Header_2, selects headerStyle; every other value
            // uses labelStyle.
            GUIStyle actualLabelStyle = labelStyle == CheatGUILabelStyle.Header
                ? CheatGui.headerStyle
                : CheatGui.labelStyle;

            DrawFieldName(ref rectangle, fieldName);
            GUI.Label(rectangle, text, actualLabelStyle);
        }

        /// <summary>
        /// Returns a one line input field.
        /// </summary>
        /// <returns>Current input.</returns>
        /// <param name="cursor">Cursor.</param>
        /// <param name="currentInput">The current input.</param>
        /// <param name="fieldName">(Optional) field name.</param>
        public static string InputField(ref Cursor cursor, bool isRenderPass, string currentInput,
            string fieldName = "")
        {
            // Input rows take buttonHeight rather than lineHeight.
            return InputField(cursor.Allocate(buttonHeight), isRenderPass, currentInput, fieldName);
        }
        
        public static string InputField(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, string currentInput,
            string fieldName = "")
        {
            // If the rectangle is shorter than buttonHeight, the shortfall comes from the cursor
            // and the rectangle grows to buttonHeight.
            float height = rectangle.height - buttonHeight;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = buttonHeight;
            }

            return InputField(rectangle, isRenderPass, currentInput, fieldName);
        }

        private static string InputField(Rect rectangle, bool isRenderPass, string currentInput, string fieldName)
        {
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                // Unchanged input is returned when nothing is drawn, so edits happen only on
                // visible render passes.
                return currentInput;
            }

            DrawFieldName(ref rectangle, fieldName);
            // GUI.TextField returns the whole edited string, which replaces the caller's value.
            currentInput = GUI.TextField(rectangle, currentInput, textFieldStyle);
            return currentInput;
        }

        public static string TextArea(ref Cursor cursor, bool isRenderPass, string currentInput,
            string fieldName = "")
        {
            // Starts at a single buttonHeight row, the same as an input field.
            return TextArea(cursor.Allocate(buttonHeight), isRenderPass, currentInput, fieldName);
        }
        
        public static string TextArea(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, string currentInput,
            string fieldName = "")
        {
            // If the rectangle is shorter than buttonHeight, the shortfall comes from the cursor
            // and the rectangle grows to buttonHeight.
            float height = rectangle.height - buttonHeight;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = buttonHeight;
            }

            return TextArea(rectangle, isRenderPass, currentInput, fieldName);
        }

        private static string TextArea(Rect rectangle, bool isRenderPass, string currentInput,
            string fieldName)
        {
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return currentInput;
            }

            DrawFieldName(ref rectangle, fieldName);
            // textAreaStyle wraps words and anchors text at the top left.
            currentInput = GUI.TextArea(rectangle, currentInput, textAreaStyle);
            return currentInput;
        }

        /// <summary>
        /// Returns a clickable label with < value > to cycle through enums.
        /// </summary>
        /// <returns>New enumValue.</returns>
        /// <param name="cursor">Cursor.</param>
        /// <param name="enumValue">Enum value.</param>
        /// <param name="currentIndex">Current index.</param>
        /// <param name="fieldName">Field name.</param>
        public static Enum EnumSelection(ref Cursor cursor, bool isRenderPass, Enum enumValue, ref int currentIndex,
            string fieldName)
        {
            // Takes a buttonHeight row from the cursor.
            return EnumSelection(cursor.Allocate(buttonHeight), isRenderPass, enumValue, ref currentIndex, fieldName);
        }
        
        public static Enum EnumSelection(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, Enum enumValue, ref int currentIndex,
            string fieldName)
        {
            // If the rectangle is shorter than buttonHeight, the shortfall comes from the cursor
            // and the rectangle grows to buttonHeight.
            float height = rectangle.height - buttonHeight;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = buttonHeight;
            }

            return EnumSelection(rectangle, isRenderPass, enumValue, ref currentIndex, fieldName);
        }

        private static Enum EnumSelection(Rect rectangle, bool isRenderPass, Enum enumValue, ref int selectedIndex,
            string fieldName)
        {
            // When nothing is drawn, selectedIndex is left alone and the value is returned
            // unchanged.
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return enumValue;
            }

            // The row is split after two gaps. A 600-wide row with gap 11 leaves 578: the name
            // gets 190.74, the current value gets the remaining 196.52, and the rest holds the
            // pending name and two buttons.
            float totalWidth = rectangle.width - SPACE_INBETWEEN_FIELDS_PROPERTIES * 2;
            float fieldNameWidth = totalWidth * 0.33f;
            float currentValueWidth = totalWidth * 0.33f;
            float buttonsWidth = totalWidth - fieldNameWidth - currentValueWidth;

            GUI.Label(
                new Rect(rectangle.x, rectangle.y, fieldNameWidth, rectangle.height),
                fieldName, propertyHeaderStyle);

            rectangle.x += fieldNameWidth + SPACE_INBETWEEN_FIELDS_PROPERTIES;
            rectangle.width -= fieldNameWidth + SPACE_INBETWEEN_FIELDS_PROPERTIES;

            // The enum's current value is drawn in a buttonsWidth column; the width after it goes
            // to the pending selection and the buttons.
            GUI.Label(
                new Rect(rectangle.x, rectangle.y, buttonsWidth, rectangle.height),
                enumValue.ToString(), propertyStyle);

            rectangle.x += buttonsWidth + SPACE_INBETWEEN_FIELDS_PROPERTIES;
            rectangle.width -= buttonsWidth + SPACE_INBETWEEN_FIELDS_PROPERTIES;

            // Enum.GetNames lists every name, aliases included, and the pending index walks over
            // that list.
            string[] enumConstants = Enum.GetNames(enumValue.GetType());
            float enumSetButtonWidth = SingletonInitializationBehaviour<CheatGui>.instance.nextEnumValueButtonWidth;
            // The pending name gets whatever width remains after the two buttons, each 44 wide at
            // ScaleFactor 1.
            float currentValueWidthCondensed = rectangle.width - enumSetButtonWidth * 2;

            // The caller's -1 means "not yet chosen", and the index is then taken from the current
            // value. A name that is not in the list gives IndexOf −1, which is clamped to 0; a
            // flags value printing as "A, B" is one example.
            if (selectedIndex == -1)
            {
                selectedIndex = Mathf.Max(0, Array.IndexOf(enumConstants, enumValue.ToString()));
            }

            GUI.Label(new Rect(rectangle.x, rectangle.y, currentValueWidthCondensed,
                    rectangle.height),
                enumConstants[selectedIndex], textFieldStyle);
            rectangle.x += currentValueWidthCondensed;
            if (GUI.Button(new Rect(rectangle.x, rectangle.y, enumSetButtonWidth,
                    rectangle.height),
                ">", buttonStyle))
            {
                // Cycles with wraparound: with 3 names, index 2 goes back to 0.
                selectedIndex = (selectedIndex + 1) % enumConstants.Length;
            }

            rectangle.x += enumSetButtonWidth;
            if (GUI.Button(new Rect(rectangle.x, rectangle.y, enumSetButtonWidth,
                    rectangle.height),
                "Set", buttonStyle))
            {
                // Only "Set" changes the returned value. ">" changes just the pending index held
                // in the caller's variable.
                enumValue =
                    (Enum)Enum.Parse(enumValue.GetType(), enumConstants[selectedIndex]);
            }

            return enumValue;
        }

        /// <summary>
        /// Returns an on/off toggle with text.
        /// </summary>
        /// <returns>Value.</returns>
        /// <param name="cursor">Cursor.</param>
        /// <param name="value">Value.</param>
        /// <param name="text">Text.</param>
        /// <param name="fieldName">Field name.</param>
        public static bool Toggle(ref Cursor cursor, bool isRenderPass, bool value, string text, string fieldName = "")
        {
            // Takes a toggleSize row from the cursor.
            return Toggle(cursor.Allocate(toggleSize), isRenderPass, value, text, fieldName);
        }

        public static bool Toggle(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, bool value, string text, string fieldName = "")
        {
            // If the rectangle is shorter than toggleSize, the shortfall comes from the cursor and
            // the rectangle grows to toggleSize.
            float height = rectangle.height - toggleSize;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = toggleSize;
            }
            
            return Toggle(rectangle, isRenderPass, value, text, fieldName);
        }
        
        private static bool Toggle(Rect rectangle, bool isRenderPass, bool value, string text, string fieldName = "", GUIStyle style = null)
        {
            // Hidden or non-render passes return the value unchanged.
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return value;
            }

            DrawFieldName(ref rectangle, fieldName);
            // The toggle box is a toggleSize square at the left of the remaining area. The caption
            // label starts toggleSize plus 10 scaled pixels to its right.
            value = Toggle(rectangle.x, rectangle.y, value, style);
            rectangle.x += toggleSize + 10 * ScaleFactor;
            GUI.Label(rectangle, text, labelStyle);

            return value;
        }

        /// <summary>
        /// Returns an on/off toggle.
        /// </summary>
        /// <returns>Value.</returns>
        /// <param name="posX">Position x.</param>
        /// <param name="posY">Position y.</param>
        /// <param name="value">Value.</param>
        private static bool Toggle(float posX, float posY, bool value, GUIStyle style = null)
        {
            // With no style given, the shared toggleStyle is used.
            return GUI.Toggle(new Rect(posX, posY, toggleSize, toggleSize), value, "",
                style == null ? CheatGui.toggleStyle : style);
        }

        /// <summary>
        /// Creates a button with text, style and text alignment, returns true when clicked.
        /// </summary>
        /// <returns><c>true</c>, if button is clicked, <c>false</c> otherwise.</returns>
        /// <param name="cursor">Cursor.</param>
        /// <param name="text">Text.</param>
        /// <param name="textAnchor">TextextAnchor.</param>
        /// <param name="style">(Optional) Button style.</param>
        /// <param name="fieldName">Field name.</param>
        public static bool Button(ref Cursor cursor, bool isRenderPass, string text,
            TextAnchor textAnchor = TextAnchor.MiddleCenter, string fieldName = "", GUIStyle style = null)
        {
            // Takes a buttonHeight row from the cursor.
            return Button(cursor.Allocate(buttonHeight), isRenderPass, text, textAnchor, fieldName, style);
        }
        
        public static bool Button(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, string text,
            TextAnchor textAnchor = TextAnchor.MiddleCenter, string fieldName = "", GUIStyle style = null)
        {
            // If the rectangle is shorter than buttonHeight, the shortfall comes from the cursor
            // and the rectangle grows to buttonHeight.
            float height = rectangle.height - buttonHeight;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = buttonHeight;
            }

            return Button(rectangle, isRenderPass, text, textAnchor, fieldName, style);
        }

        private static bool Button(Rect rectangle, bool isRenderPass, string text,
            TextAnchor textAnchor = TextAnchor.MiddleCenter, string fieldName = "", GUIStyle style = null)
        {
            // When the button is not drawn it cannot be clicked, so false is returned.
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return false;
            }

            DrawFieldName(ref rectangle, fieldName);
            // The alignment is set on the shared buttonStyle only for this call. The finally block
            // restores it even if GUI.Button throws, so later buttons keep the usual alignment.
            var originalAlignment = buttonStyle.alignment;
            try
            {
                buttonStyle.alignment = textAnchor;
                return GUI.Button(rectangle, text, style == null ? buttonStyle : style);
            }
            finally
            {
                buttonStyle.alignment = originalAlignment;
            }
        }

        /// <summary>
        /// Creates a radio group with text labels.
        /// </summary>
        /// <returns><c>true</c>, if radio group list changed, <c>false</c> otherwise.</returns>
        /// <param name="cursor">Cursor.</param>
        /// <param name="values">Values.</param>
        /// <param name="selectedIndex">Selected index.</param>
        /// <param name="fieldName">Field name.</param>
        public static bool RadioGroup(ref Cursor cursor, bool isRenderPass, IEnumerable<string> values, ref int selectedIndex,
            string fieldName = "")
        {
            // Takes one toggleSize row per option, and at least one row so that the empty-list
            // message has room.
            return RadioGroup(cursor.Allocate(Mathf.Max(1,values.Count())*toggleSize), isRenderPass, values, ref selectedIndex, fieldName);
        }
        
        public static bool RadioGroup(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, IEnumerable<string> values, ref int selectedIndex,
            string fieldName = "")
        {
            // Only the cursor takes the shortfall here; the rectangle keeps its height, and the
            // private overload lays out rows of toggleSize from its top.
            float requiredHeight = Mathf.Max(1,values.Count())*toggleSize;
            float height = rectangle.height - requiredHeight;
            
            if (height < 0)
            {
                cursor.Allocate(-height);
            }
            
            return RadioGroup(rectangle, isRenderPass, values, ref selectedIndex, fieldName);
        }
        
        private static bool RadioGroup(Rect rectangle, bool isRenderPass, IEnumerable<string> values, ref int selectedIndex,
            string fieldName = "")
        {
            // Hidden or non-render passes report no change.
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return false;
            }

            DrawFieldName(ref rectangle, fieldName);
            // Each option gets one toggleSize row, starting at the top of the rectangle.
            rectangle.height = toggleSize;

            // For an empty list a message is drawn in the skin's default label style, and no
            // change is reported.
            if (values.Count() == 0)
            {
                GUI.Label(rectangle, "No options available");
                return false;
            }

            int previouslySelectedIndex = selectedIndex;

            int index = 0;
            foreach (string item in values)
            {
                // Only clicking an unselected option changes the selection; clicking the selected
                // one leaves it selected.
                bool toggled = (index == selectedIndex);
                bool toggledNow =
                    Toggle(rectangle, isRenderPass, toggled, item, "",
                        CheatGui.radioGroupToggleStyle);
                rectangle.y += toggleSize;
                if (toggled != toggledNow && toggled == false)
                {
                    selectedIndex = index;
                }

                index++;
            }

            // Reports a change exactly when the selected index moved during this call.
            return previouslySelectedIndex != selectedIndex;
        }

        /// <summary>
        /// Returns a slider, that can be modified by dragging or entered via text field.
        /// </summary>
        /// <returns>Slider value.</returns>
        /// <param name="cursor">Cursor.</param>
        /// <param name="value">Value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Max value.</param>
        /// <param name="fieldName">Field name.</param>
        public static float Slider(ref Cursor cursor, bool isRenderPass, float value, float minValue, float maxValue, string fieldName = "")
        {
            // Takes a toggleSize row from the cursor for the float slider.
            return Slider(cursor.Allocate(toggleSize), isRenderPass, value, minValue, maxValue, fieldName);
        }
        
        /// <summary>
        /// Takes a toggleSize row from the cursor for the integer slider.
        /// </summary>
        public static int Slider(ref Cursor cursor, bool isRenderPass, int value, int minValue, int maxValue, string fieldName = "")
        {
            return Slider(cursor.Allocate(toggleSize), isRenderPass, value, minValue, maxValue, fieldName);
        }
        
        public static float Slider(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, float value, float minValue, float maxValue, string fieldName = "")
        {
            // If the rectangle is shorter than toggleSize, the cursor supplies the shortfall and
            // the rectangle becomes buttonHeight high. That is the same height, because toggleSize
            // is defined as buttonHeight.
            float height = rectangle.height - toggleSize;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = buttonHeight;
            }

            return Slider(rectangle, isRenderPass, value, minValue, maxValue, fieldName);
        }
        
        /// <summary>
        /// Integer variant of the overload above, with the same height handling.
        /// </summary>
        public static int Slider(ref Rect rectangle, ref Cursor cursor, bool isRenderPass, int value, int minValue, int maxValue, string fieldName = "")
        {
            float height = rectangle.height - toggleSize;
            if (height < 0)
            {
                cursor.Allocate(-height);
                rectangle.height = buttonHeight;
            }
            return Slider(rectangle, isRenderPass, value, minValue, maxValue, fieldName);
        }

        /// <summary>
        /// Draw slider as shown under Slider(float value, float minValue, float maxValue, string
        /// fieldName = "", TextextAnchor textextAnchor)
        /// </summary>
        /// <returns>The slider.</returns>
        /// <param name="rectangle">Rectangle.</param>
        /// <param name="value">Value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Max value.</param>
        /// <param name="fieldName">Field name.</param>
        private static int Slider(Rect rectangle, bool isRenderPass, int value, int minValue, int maxValue,
            string fieldName = "")
        {
            // Hidden or non-render passes return the value unchanged.
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return value;
            }

            DrawFieldName(ref rectangle, fieldName);


            // The text box is at most 60 scaled pixels wide, and the slider gets the rest of the
            // row.
            float fieldValueWidth =
                Mathf.Min(rectangle.width, 60 * CheatGui.ScaleFactor);
            string valueString = GUI.TextField(new Rect(rectangle.x, rectangle.y, fieldValueWidth,
                rectangle.height), value.ToString(CultureInfo.InvariantCulture), textFieldStyle);
            
            rectangle.x += fieldValueWidth;
            rectangle.width -= fieldValueWidth;
            
            int parsedValue;
            // Text that does not parse, such as an empty or non-numeric entry, keeps the previous
            // value.
            if (!int.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
            {
                parsedValue = value;
            }
            
            // The typed value seeds the slider, and the slider's result is rounded to the nearest
            // integer; an exact .5 rounds to the even neighbour, so 2.5 becomes 2.
            value = Mathf.RoundToInt(GUI.HorizontalSlider(rectangle, parsedValue, minValue, maxValue, CheatGui.sliderStyle, CheatGui.sliderHandleStyle));
            
            return value;
        }
        
        /// <summary>
        /// Float variant: it works like the integer slider and then rounds the result to two
        /// decimals.
        /// </summary>
        private static float Slider(Rect rectangle, bool isRenderPass, float value, float minValue, float maxValue,
            string fieldName = "")
        {
            if (!isRenderPass || !IsVisibleInScrollView(rectangle))
            {
                return value;
            }
            
            DrawFieldName(ref rectangle, fieldName);


            float fieldValueWidth =
                Mathf.Min(rectangle.width, 60 * CheatGui.ScaleFactor);
            string valueString = GUI.TextField(new Rect(rectangle.x, rectangle.y, fieldValueWidth,
                rectangle.height), value.ToString(CultureInfo.InvariantCulture), textFieldStyle);
            
            rectangle.x += fieldValueWidth;
            rectangle.width -= fieldValueWidth;
            
            float parsedValue;
            // Parsing uses the invariant culture, so "1.5" reads as one and a half whatever the
            // device's locale.
            if (!float.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue))
            {
                parsedValue = value;
            }
            
            value = GUI.HorizontalSlider(rectangle, parsedValue, minValue, maxValue, CheatGui.sliderStyle, CheatGui.sliderHandleStyle);
            
            // Keeps two decimals: 3.14159 becomes 314 after scaling and rounding, and so 3.14.
            value = Mathf.RoundToInt(value * 100) / 100f;
            
            return value;
        }
    }
}
