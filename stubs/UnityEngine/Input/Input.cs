// Stand-in for UnityEngine.Input, Touch, Gyroscope, Cursor and Handheld: no device; values come from the host or a test through InputStandIn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float radius { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 gravity { get; set; }
    }

    public static class Input
    {
        private static readonly Gyroscope s_Gyro = new Gyroscope();

        public static Vector3 mousePosition => InputStandIn.mousePosition;
        public static Vector2 mouseScrollDelta => InputStandIn.mouseScrollDelta;
        public static bool mousePresent => InputStandIn.mousePresent;
        public static bool touchSupported => InputStandIn.touchSupported;
        /// <summary>
        /// Fixed false here; Unity reports what the device supports.
        /// </summary>
        public static bool stylusTouchSupported => false;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount => InputStandIn.touches.Count;
        public static Touch[] touches => InputStandIn.touches.ToArray();
        /// <summary>
        /// Always zero here, with no accelerometer behind it, unlike Unity.
        /// </summary>
        public static Vector3 acceleration => Vector3.zero;
        /// <summary>
        /// A plain object whose attitude and gravity change only when code sets them, unlike
        /// Unity's device gyroscope.
        /// </summary>
        public static Gyroscope gyro => s_Gyro;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= InputStandIn.touches.Count)
                throw new ArgumentException("Index out of bounds.");
            return InputStandIn.touches[index];
        }

        public static bool GetKey(KeyCode key) => InputStandIn.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputStandIn.keysDown.Contains(key);
        public static bool GetKey(string name) => GetKey(InputStandIn.ParseKey(name));

        public static bool GetMouseButton(int button) => InputStandIn.mouseButtons.Contains(button);
        public static bool GetMouseButtonDown(int button) => InputStandIn.mouseButtonsDown.Contains(button);

        /// <summary>
        /// Returns the set value with no smoothing, and 0 for a name never set, whereas Unity
        /// smooths keyboard axes and throws for an axis not set up.
        /// </summary>
        public static float GetAxis(string axisName) => InputStandIn.GetAxis(axisName);
        /// <summary>
        /// An unknown button name gives false here; Unity throws for a button not set up in its
        /// input settings.
        /// </summary>
        public static bool GetButton(string buttonName) => InputStandIn.buttons.Contains(buttonName);

        public static string[] GetJoystickNames() => InputStandIn.joystickNames.ToArray();
    }

    /// <summary>
    /// The stand-in's own input source, not Unity API: the host or a test sets keys, buttons, axes, the mouse and touches.
    /// A press or release counts as "Down"/"Up" until the host calls EndFrame at the end of the frame.
    /// </summary>
    public static class InputStandIn
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        internal static readonly HashSet<int> mouseButtons = new HashSet<int>();
        internal static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
        internal static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();
        internal static readonly HashSet<string> buttons = new HashSet<string>();
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>();
        internal static readonly HashSet<string> buttonsUp = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly List<Touch> touches = new List<Touch>();
        internal static readonly List<string> joystickNames = new List<string>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent { get; set; } = true;
        public static bool touchSupported { get; set; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            Set(keys, keysDown, keysUp, key, pressed);
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            Set(mouseButtons, mouseButtonsDown, mouseButtonsUp, button, pressed);
        }

        public static void SetButton(string buttonName, bool pressed)
        {
            Set(buttons, buttonsDown, buttonsUp, buttonName, pressed);
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static void SetJoystickNames(params string[] names)
        {
            joystickNames.Clear();
            joystickNames.AddRange(names);
        }

        public static void SetTouches(params Touch[] current)
        {
            touches.Clear();
            touches.AddRange(current);
        }

        /// <summary>Called by the host after the frame's updates: this frame's presses and releases stop counting as new.</summary>
        public static void EndFrame()
        {
            keysDown.Clear();
            keysUp.Clear();
            mouseButtonsDown.Clear();
            mouseButtonsUp.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        public static void Reset()
        {
            EndFrame();
            keys.Clear();
            mouseButtons.Clear();
            buttons.Clear();
            axes.Clear();
            touches.Clear();
            joystickNames.Clear();
        }

        internal static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        internal static KeyCode ParseKey(string name)
        {
            if (name != null && name.Length == 1 && char.IsLetterOrDigit(name[0]))
                return char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : KeyCode.A + (char.ToLowerInvariant(name[0]) - 'a');
            // Names are matched to KeyCode members with spaces dropped, so "left shift" gives
            // LeftShift, but Unity names with no such member, such as "up", throw here.
            if (Enum.TryParse(name?.Replace(" ", ""), true, out KeyCode key))
                return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        private static void Set<T>(HashSet<T> held, HashSet<T> down, HashSet<T> up, T item, bool pressed)
        {
            if (pressed && held.Add(item))
                down.Add(item);
            else if (!pressed && held.Remove(item))
                up.Add(item);
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        /// <summary>The stand-in's own record of the last SetCursor call.</summary>
        public static Texture2D currentTexture { get; private set; }
        public static Vector2 currentHotspot { get; private set; }

        /// <summary>
        /// Only records the values; no cursor changes on screen and cursorMode is ignored.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture;
            currentHotspot = hotspot;
        }
    }

    public static class Handheld
    {
        /// <summary>The stand-in's own count of Vibrate calls.</summary>
        public static int vibrationCount { get; private set; }

        public static void Vibrate()
        {
            vibrationCount++;
        }
    }
}
