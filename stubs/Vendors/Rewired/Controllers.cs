// Stand-in for Rewired's controllers (namespace Rewired): Controller with its button and axis
// elements, Keyboard and Mouse (read from the Unity stand-in's Input), Joystick (a gamepad whose
// element values the host or a test sets, with a record of its motor levels) and CustomController
// (values from the callbacks the game sets), plus the gamepad template.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        public abstract class Element
        {
            public int id { get; }
            public string name { get; }
            internal abstract float Value { get; }

            protected Element(int id, string name)
            {
                this.id = id;
                this.name = name;
            }

            internal abstract void Update(float value);
        }

        public sealed class Button : Element
        {
            public bool value { get; private set; }
            internal override float Value => value ? 1f : 0f;

            internal Button(int id, string name) : base(id, name)
            {
            }

            internal override void Update(float value) => this.value = value != 0f;
        }

        public sealed class Axis : Element
        {
            public float value { get; private set; }
            /// <summary>Change since the last input update.</summary>
            public float valueDelta { get; private set; }
            internal override float Value => value;

            internal Axis(int id, string name) : base(id, name)
            {
            }

            internal override void Update(float value)
            {
                valueDelta = value - this.value;
                this.value = value;
            }
        }

        private readonly List<Element> _elements = new List<Element>();
        private readonly Dictionary<int, Element> _byId = new Dictionary<int, Element>();

        public int id { get; }
        public string name { get; }
        public string tag { get; }
        public ControllerType type { get; }
        public virtual Guid hardwareTypeGuid => Guid.Empty;
        public IList<Element> Elements => _elements;

        protected Controller(int id, string name, string tag, ControllerType type)
        {
            this.id = id;
            this.name = name;
            this.tag = tag;
            this.type = type;
        }

        protected void AddElement(Element element)
        {
            _elements.Add(element);
            _byId[element.id] = element;
        }

        internal Element GetElement(int elementId) => _byId.TryGetValue(elementId, out Element element) ? element : null;

        public bool GetAnyButton() => _elements.Any(x => x is Button b && b.value);

        /// <summary>Input this update: a held button or an axis that is or was just away from zero.</summary>
        internal bool IsActive => _elements.Any(x => x.Value != 0f || (x is Axis a && a.valueDelta != 0f));

        public virtual T GetTemplate<T>() where T : IControllerTemplate => default;

        /// <summary>Reads the device into the elements; called once per input update.</summary>
        internal abstract void Poll();
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", null, ControllerType.Keyboard)
        {
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Distinct())
            {
                if (key != KeyCode.None && key < KeyCode.Mouse0)
                {
                    AddElement(new Button((int)key, key.ToString()));
                }
            }
        }

        internal override void Poll()
        {
            foreach (Element element in Elements)
            {
                element.Update(Input.GetKey((KeyCode)element.id) ? 1f : 0f);
            }
        }
    }

    /// <summary>
    /// Axes 0-2 are the movement since the last update and the wheel; buttons 3-7 are Unity's mouse
    /// buttons 0-4.
    /// </summary>
    public sealed class Mouse : Controller
    {
        private Vector3 _lastPosition;
        private bool _hasPosition;

        internal Mouse() : base(0, "Mouse", null, ControllerType.Mouse)
        {
            AddElement(new Axis(0, "Mouse Horizontal"));
            AddElement(new Axis(1, "Mouse Vertical"));
            AddElement(new Axis(2, "Mouse Wheel"));
            AddElement(new Button(3, "Left Mouse Button"));
            AddElement(new Button(4, "Right Mouse Button"));
            AddElement(new Button(5, "Mouse Button 3"));
            AddElement(new Button(6, "Mouse Button 4"));
            AddElement(new Button(7, "Mouse Button 5"));
        }

        internal override void Poll()
        {
            Vector3 position = Input.mousePosition;
            Vector3 delta = _hasPosition ? position - _lastPosition : Vector3.zero;
            _lastPosition = position;
            _hasPosition = true;
            Elements[0].Update(delta.x);
            Elements[1].Update(delta.y);
            Elements[2].Update(Input.mouseScrollDelta.y);
            for (int i = 0; i < 5; i++)
            {
                Elements[3 + i].Update(Input.GetMouseButton(i) ? 1f : 0f);
            }
        }
    }

    /// <summary>
    /// A gamepad. Its element ids are those of the gamepad template, in this order.
    /// </summary>
    public sealed class Joystick : Controller
    {
        private static readonly string[] Layout =
        {
            "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y",
            "Action Bottom Row 1", "Action Bottom Row 2", "Action Bottom Row 3",
            "Action Top Row 1", "Action Top Row 2", "Action Top Row 3",
            "Left Shoulder 1", "Left Shoulder 2", "Right Shoulder 1", "Right Shoulder 2",
            "Center 1", "Center 2", "Center 3", "Left Stick Button", "Right Stick Button",
            "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
        };

        private static readonly int[] AxisIds = { 0, 1, 2, 3, 11, 13 };

        private readonly Dictionary<int, float> _fed = new Dictionary<int, float>();
        private readonly Guid _hardwareTypeGuid;
        private readonly GamepadTemplate _template;

        public override Guid hardwareTypeGuid => _hardwareTypeGuid;
        public bool supportsVibration { get; }
        /// <summary>The stand-in's record of the motor levels last sent.</summary>
        public float vibrationLeftMotor { get; private set; }
        public float vibrationRightMotor { get; private set; }

        internal Joystick(int id, string name, Guid hardwareTypeGuid, bool supportsVibration) : base(id, name, null, ControllerType.Joystick)
        {
            _hardwareTypeGuid = hardwareTypeGuid;
            this.supportsVibration = supportsVibration;
            for (int i = 0; i < Layout.Length; i++)
            {
                AddElement(AxisIds.Contains(i) ? (Element)new Axis(i, Layout[i]) : new Button(i, Layout[i]));
            }
            _template = new GamepadTemplate(this, Layout);
        }

        /// <summary>The stand-in's device input: the value a button takes from the next input update on.</summary>
        public void SetButtonValue(int elementId, bool pressed) => _fed[elementId] = pressed ? 1f : 0f;

        /// <summary>The stand-in's device input: the value an axis takes from the next input update on.</summary>
        public void SetAxisValue(int elementId, float value) => _fed[elementId] = value;

        /// <summary>
        /// In this stub SetVibration only records the levels clamped to 0..1 and drives no
        /// hardware, unlike Rewired, where the levels go to the joystick's motors.
        /// </summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel)
        {
            if (!supportsVibration)
            {
                return;
            }
            vibrationLeftMotor = Mathf.Clamp01(leftMotorLevel);
            vibrationRightMotor = Mathf.Clamp01(rightMotorLevel);
        }

        public void StopVibration() => SetVibration(0f, 0f);

        public override T GetTemplate<T>() => _template is T template ? template : default;

        internal override void Poll()
        {
            foreach (Element element in Elements)
            {
                element.Update(_fed.TryGetValue(element.id, out float value) ? value : 0f);
            }
        }
    }

    /// <summary>
    /// Axes have the ids 0..axisCount-1 and buttons the ids after them; the callbacks get the index
    /// among the buttons or among the axes.
    /// </summary>
    public sealed class CustomController : Controller
    {
        private readonly int _axisCount;
        private Func<int, bool> _buttonCallback;
        private Func<int, float> _axisCallback;

        internal CustomController(int id, string name, string tag, int buttonCount, int axisCount) : base(id, name, tag, ControllerType.Custom)
        {
            _axisCount = axisCount;
            for (int i = 0; i < axisCount; i++)
            {
                AddElement(new Axis(i, "Axis " + i));
            }
            for (int i = 0; i < buttonCount; i++)
            {
                AddElement(new Button(axisCount + i, "Button " + i));
            }
        }

        public void SetButtonUpdateCallback(Func<int, bool> callback) => _buttonCallback = callback;

        public void SetAxisUpdateCallback(Func<int, float> callback) => _axisCallback = callback;

        internal override void Poll()
        {
            foreach (Element element in Elements)
            {
                if (element is Axis)
                {
                    element.Update(_axisCallback?.Invoke(element.id) ?? 0f);
                }
                else
                {
                    element.Update(_buttonCallback != null && _buttonCallback(element.id - _axisCount) ? 1f : 0f);
                }
            }
        }
    }

    public interface IControllerTemplate
    {
        Controller controller { get; }
    }

    public interface IControllerTemplateElement
    {
        int id { get; }
        string name { get; }
    }

    public interface IGamepadTemplate : IControllerTemplate
    {
        /// <summary>Clears results and adds the template elements the controller element stands for.</summary>
        int GetElementTargets(ControllerElementTarget target, IList<ControllerTemplateElementTarget> results);
    }

    public struct ControllerElementTarget
    {
        public int elementIdentifierId { get; }

        public ControllerElementTarget(int elementIdentifierId)
        {
            this.elementIdentifierId = elementIdentifierId;
        }
    }

    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element { get; }

        internal ControllerTemplateElementTarget(IControllerTemplateElement element)
        {
            this.element = element;
        }
    }

    internal sealed class GamepadTemplate : IGamepadTemplate
    {
        private sealed class TemplateElement : IControllerTemplateElement
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        private readonly TemplateElement[] _elements;

        public Controller controller { get; }

        internal GamepadTemplate(Controller controller, string[] layout)
        {
            this.controller = controller;
            _elements = layout.Select((name, i) => new TemplateElement { id = i, name = name }).ToArray();
        }

        /// <summary>
        /// In this stub a joystick element maps to the template element with the same id, since
        /// both come from the same layout array; Rewired takes this element-to-template mapping
        /// from the controller's hardware definition instead.
        /// </summary>
        public int GetElementTargets(ControllerElementTarget target, IList<ControllerTemplateElementTarget> results)
        {
            results.Clear();
            if (target.elementIdentifierId >= 0 && target.elementIdentifierId < _elements.Length)
            {
                results.Add(new ControllerTemplateElementTarget(_elements[target.elementIdentifierId]));
            }
            return results.Count;
        }
    }
}
