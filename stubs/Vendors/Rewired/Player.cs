// Stand-in for Rewired's Player (namespace Rewired): its controllers and maps, its actions' values
// (worked out from the enabled maps of its controllers at each input update, as Rewired does) and
// the input event delegates that fire from those values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        /// <summary>The stand-in's double-press time.</summary>
        private const float DoublePressTime = 0.3f;

        private sealed class Listener
        {
            public Action<InputActionEventData> callback;
            public UpdateLoopType updateLoop;
            public InputActionEventType eventType;
            public int actionId;
            public float[] arguments = new float[0];
        }

        private readonly List<Listener> _listeners = new List<Listener>();
        private readonly float[] _values;
        private readonly float[] _previous;
        private readonly float[] _lastPressTime;
        private readonly bool[] _doublePressed;
        private readonly List<InputActionSourceData>[] _sources;
        /// <summary>Unscaled time of this input update and of the one before.</summary>
        private float _time, _lastTime;

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        internal Player(int id, string name, int actionCount)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
            _values = new float[actionCount];
            _previous = new float[actionCount];
            _lastPressTime = Enumerable.Repeat(float.NegativeInfinity, actionCount).ToArray();
            _doublePressed = new bool[actionCount];
            _sources = Enumerable.Range(0, actionCount).Select(x => new List<InputActionSourceData>()).ToArray();
        }

        public float GetAxis(string actionName) => GetAxis(ActionId(actionName));

        public float GetAxis(int actionId) => actionId < 0 ? 0f : _values[actionId];

        public float GetAxisDelta(string actionName)
        {
            int actionId = ActionId(actionName);
            return actionId < 0 ? 0f : _values[actionId] - _previous[actionId];
        }

        public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName)
        {
            return new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));
        }

        internal IList<InputActionSourceData> GetCurrentInputSources(int actionId) => _sources[actionId];

        public IList<InputActionSourceData> GetCurrentInputSources(string actionName)
        {
            int actionId = ActionId(actionName);
            return actionId < 0 ? new List<InputActionSourceData>() : _sources[actionId];
        }

        public bool GetButton(string actionName) => GetAxis(actionName) != 0f;

        /// <summary>Relative while a mouse drives the action (its axes report movement), else absolute.</summary>
        public AxisCoordinateMode GetAxisCoordinateMode(string actionName)
        {
            return GetCurrentInputSources(actionName).Any(x => x.controllerType == ControllerType.Mouse) ? AxisCoordinateMode.Relative : AxisCoordinateMode.Absolute;
        }

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName)
        {
            int actionId = ActionId(actionName);
            if (actionId < 0)
            {
                Debug.LogError("Rewired: no action named " + actionName);
                return;
            }
            _listeners.Add(new Listener { callback = callback, updateLoop = updateLoop, eventType = eventType, actionId = actionId });
        }

        /// <summary>For every action.</summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            _listeners.Add(new Listener { callback = callback, updateLoop = updateLoop, eventType = eventType, actionId = -1 });
        }

        /// <summary>The arguments of the timed event types: a time in seconds, or the shortest and longest press.</summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName, params object[] arguments)
        {
            AddInputEventDelegate(callback, updateLoop, eventType, actionName);
            if (ActionId(actionName) >= 0)
            {
                _listeners[_listeners.Count - 1].arguments = arguments.Select(Convert.ToSingle).ToArray();
            }
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            _listeners.RemoveAll(x => x.callback == callback && x.updateLoop == updateLoop && x.eventType == eventType && x.actionId == -1);
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, string actionName)
        {
            int actionId = ActionId(actionName);
            _listeners.RemoveAll(x => x.callback == callback && x.updateLoop == updateLoop && x.actionId == actionId);
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName)
        {
            int actionId = ActionId(actionName);
            _listeners.RemoveAll(x => x.callback == callback && x.updateLoop == updateLoop && x.eventType == eventType && x.actionId == actionId);
        }

        private static int ActionId(string actionName) => ReInput.mapping.GetAction(actionName)?.id ?? -1;

        /// <summary>Works out every action from the enabled element maps of the player's controllers.</summary>
        internal void UpdateActions()
        {
            _lastTime = _time;
            _time = Time.unscaledTime;
            for (int a = 0; a < _values.Length; a++)
            {
                _previous[a] = _values[a];
                _values[a] = 0f;
                _sources[a].Clear();
            }
            foreach (Controller controller in controllers.All)
            {
                foreach (ControllerMap map in controllers.maps.GetMaps(controller.type, controller.id).Where(x => x.enabled))
                {
                    foreach (ActionElementMap elementMap in map.AllMaps.Where(x => x.enabled))
                    {
                        Controller.Element element = controller.GetElement(elementMap.elementIdentifierId);
                        float value = element?.Value ?? 0f;
                        if (element is Controller.Button && elementMap.axisContribution == Pole.Negative)
                        {
                            value = -value;
                        }
                        if (value == 0f)
                        {
                            continue;
                        }
                        int a = elementMap.actionId;
                        if (Mathf.Abs(value) > Mathf.Abs(_values[a]))
                        {
                            _values[a] = value;
                        }
                        if (!_sources[a].Any(x => x.controller == controller))
                        {
                            _sources[a].Add(new InputActionSourceData(controller));
                        }
                    }
                }
            }
            for (int a = 0; a < _values.Length; a++)
            {
                _doublePressed[a] = false;
                if (_values[a] != 0f && _previous[a] == 0f)
                {
                    _doublePressed[a] = _time - _lastPressTime[a] <= DoublePressTime;
                    _lastPressTime[a] = _time;
                }
            }
            controllers.UpdateLastActive();
        }

        internal void RaiseInputEvents()
        {
            foreach (Listener listener in _listeners.ToArray())
            {
                for (int a = Math.Max(listener.actionId, 0); a < (listener.actionId < 0 ? _values.Length : listener.actionId + 1); a++)
                {
                    // Delegates registered for FixedUpdate or OnGUI stay in the list but are never
                    // called in this stub, unlike Rewired, which raises events in those update
                    // loops too.
                    if (listener.updateLoop == UpdateLoopType.Update && _listeners.Contains(listener) && Happened(listener, a))
                    {
                        listener.callback(new InputActionEventData(this, a, listener.eventType));
                    }
                }
            }
        }

        private bool Happened(Listener listener, int a)
        {
            bool now = _values[a] != 0f;
            bool before = _previous[a] != 0f;
            // How long the press has lasted (at the release: how long it lasted), and as of the update before.
            float heldFor = _time - _lastPressTime[a];
            float heldBefore = _lastTime - _lastPressTime[a];
            float[] arguments = listener.arguments;
            float time = arguments.Length > 0 ? arguments[0] : 0f;
            float longest = arguments.Length > 1 ? arguments[1] : float.MaxValue;
            bool releasedWithin = !now && before && heldFor >= time && heldFor <= longest;
            switch (listener.eventType)
            {
                case InputActionEventType.ButtonPressed: return now;
                case InputActionEventType.ButtonJustPressed: return now && !before;
                case InputActionEventType.ButtonJustReleased: return !now && before;
                case InputActionEventType.ButtonDoublePressed: return _doublePressed[a];
                case InputActionEventType.AxisActive: return now;
                case InputActionEventType.AxisActiveOrJustInactive: return now || before;
                case InputActionEventType.ButtonPressedForTime: return now && heldFor >= time;
                case InputActionEventType.ButtonJustPressedForTime:
                case InputActionEventType.ButtonLongPressConsumable: return now && heldFor >= time && !(before && heldBefore >= time);
                case InputActionEventType.ButtonPressedForTimeJustReleased: return releasedWithin;
                case InputActionEventType.ButtonJustPressedOrJustReleasedOrUp_UpImmediate: return (now && !before) || releasedWithin;
                case InputActionEventType.ButtonUnpressed: return arguments.Length > 0 ? releasedWithin : !now;
                default: return false;
            }
        }

        public sealed class ControllerHelper
        {
            private readonly Player _player;
            private readonly List<Joystick> _joysticks = new List<Joystick>();
            private readonly List<CustomController> _customControllers = new List<CustomController>();
            private readonly Dictionary<ControllerType, Controller> _lastActiveByType = new Dictionary<ControllerType, Controller>();
            private readonly List<(Action<Player, Controller> callback, ControllerType type)> _lastActiveChanged = new List<(Action<Player, Controller>, ControllerType)>();
            private Controller _lastActive;

            public MapHelper maps { get; }
            public Keyboard Keyboard { get; internal set; }
            public Mouse Mouse { get; internal set; }
            public bool hasMouse => Mouse != null;
            public IList<Joystick> Joysticks => _joysticks;
            public int joystickCount => _joysticks.Count;
            public IList<CustomController> CustomControllers => _customControllers;

            internal IEnumerable<Controller> All => new Controller[] { Keyboard, Mouse }.Where(x => x != null).Concat(_joysticks).Concat(_customControllers);

            internal ControllerHelper(Player player)
            {
                _player = player;
                maps = new MapHelper();
            }

            internal void Add(Controller controller)
            {
                if (controller is Joystick joystick)
                {
                    _joysticks.Add(joystick);
                }
                else if (controller is CustomController custom)
                {
                    _customControllers.Add(custom);
                }
            }

            public Controller GetLastActiveController() => _lastActive;

            /// <summary>Gives the controller to this player with the maps the configuration has for its type.</summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.players.Players.Where(x => x != _player))
                    {
                        other.controllers.RemoveController(controller);
                    }
                }
                if (All.Contains(controller))
                {
                    return;
                }
                Add(controller);
                ReInput.LoadMaps(_player, controller);
            }

            public void RemoveController(Controller controller)
            {
                if (controller is Joystick joystick)
                {
                    _joysticks.Remove(joystick);
                }
                else if (controller is CustomController custom)
                {
                    _customControllers.Remove(custom);
                }
                maps.RemoveMaps(controller);
            }

            public Controller GetLastActiveController(ControllerType controllerType)
            {
                return _lastActiveByType.TryGetValue(controllerType, out Controller controller) ? controller : null;
            }

            public T GetLastActiveController<T>() where T : Controller
            {
                return _lastActiveByType.Values.OfType<T>().FirstOrDefault();
            }

            public T GetFirstControllerWithTemplate<T>() where T : Controller
            {
                return All.OfType<T>().FirstOrDefault(x => x.GetTemplate<IControllerTemplate>() != null);
            }

            public T GetControllerWithTag<T>(string tag) where T : Controller
            {
                return All.OfType<T>().FirstOrDefault(x => x.tag == tag);
            }

            /// <summary>The delegate is told when the last active controller changes to one of controllerType.</summary>
            public void AddLastActiveControllerChangedDelegate(Action<Player, Controller> callback, ControllerType controllerType)
            {
                _lastActiveChanged.Add((callback, controllerType));
            }

            public void RemoveLastActiveControllerChangedDelegate(Action<Player, Controller> callback, ControllerType controllerType)
            {
                _lastActiveChanged.RemoveAll(x => x.callback == callback && x.type == controllerType);
            }

            internal void UpdateLastActive()
            {
                foreach (Controller controller in All.Where(x => x.IsActive).Reverse())
                {
                    _lastActiveByType[controller.type] = controller;
                }
                Controller active = All.FirstOrDefault(x => x.IsActive);
                if (active == null || active == _lastActive || _lastActive?.IsActive == true)
                {
                    return;
                }
                _lastActive = active;
                foreach (var listener in _lastActiveChanged.ToArray())
                {
                    if (listener.type == active.type)
                    {
                        listener.callback(_player, active);
                    }
                }
            }
        }

        public sealed class MapHelper
        {
            private readonly List<ControllerMap> _maps = new List<ControllerMap>();

            public ControllerMapLayoutManager layoutManager { get; } = new ControllerMapLayoutManager();

            internal void Add(ControllerMap map) => _maps.Add(map);

            internal void RemoveMaps(Controller controller) => _maps.RemoveAll(x => x.controllerType == controller.type && x.controllerId == controller.id);

            public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId)
            {
                return _maps.Where(x => x.controllerType == controllerType && x.controllerId == controllerId).ToList();
            }

            public IEnumerable<ControllerMap> GetAllMaps() => _maps;

            public void SetAllMapsEnabled(bool state) => _maps.ForEach(x => x.enabled = state);

            public void SetMapsEnabled(bool state, string categoryName)
            {
                int categoryId = ReInput.mapping.GetMapCategory(categoryName)?.id ?? -1;
                _maps.Where(x => x.categoryId == categoryId).ToList().ForEach(x => x.enabled = state);
            }
        }
    }

    /// <summary>
    /// The player's layout rule sets. The stand-in's maps have one layout each, so applying the rule
    /// sets keeps the maps as they are.
    /// </summary>
    public sealed class ControllerMapLayoutManager
    {
        public sealed class RuleSet
        {
            public bool enabled { get; set; }
            public string tag { get; set; }
        }

        public List<RuleSet> ruleSets { get; } = new List<RuleSet>();

        /// <summary>
        /// The body is empty in this stub, unlike Rewired, where Apply loads the player's
        /// controller maps according to the enabled rule sets.
        /// </summary>
        public void Apply()
        {
        }
    }
}
