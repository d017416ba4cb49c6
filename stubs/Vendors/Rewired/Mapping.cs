// Stand-in for Rewired's mapping types (namespace Rewired): actions, map categories, controller maps
// and their action element maps, the input event types and the data an input event hands over.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public enum ModifierKey
    {
        None = 0,
        Control = 1,
        Alt = 2,
        Shift = 3,
        Command = 4
    }

    public enum UpdateLoopType
    {
        Update = 0,
        FixedUpdate = 1,
        OnGUI = 2
    }

    public enum InputActionEventType
    {
        /// <summary>Every frame the button is held.</summary>
        ButtonPressed,
        /// <summary>The frame the button goes down.</summary>
        ButtonJustPressed,
        /// <summary>The frame the button goes up.</summary>
        ButtonJustReleased,
        /// <summary>The frame the button goes down within the double-press time of its last press.</summary>
        ButtonDoublePressed,
        /// <summary>Not raised by the stand-in.</summary>
        MultiButtonJustPressed,
        /// <summary>Every frame the axis is not zero.</summary>
        AxisActive,
        /// <summary>The axis event as the game's callers name it: raised when the axis is not zero, as AxisActive.</summary>
        Axis = AxisActive,
        /// <summary>Every frame the axis is not zero, and the frame it returns to zero.</summary>
        AxisActiveOrJustInactive,
        /// <summary>The frame a button has been held for the given time.</summary>
        ButtonJustPressedForTime,
        /// <summary>Every frame after a button has been held for the given time.</summary>
        ButtonPressedForTime,
        /// <summary>The release of a button held for at least the first and at most the second time given.</summary>
        ButtonPressedForTimeJustReleased,
        /// <summary>The press, and the release within the given times, as the game's callers name it.</summary>
        ButtonJustPressedOrJustReleasedOrUp_UpImmediate,
        /// <summary>Every frame the button is not held; with times given, the release of a press within them (a click), as the game's callers use it.</summary>
        ButtonUnpressed,
        /// <summary>The frame a button has been held for the given time, as the game's callers name it (the stand-in does not consume it).</summary>
        ButtonLongPressConsumable,
        /// <summary>The double press as the game's callers name it.</summary>
        ButtonDoubleTapped = ButtonDoublePressed
    }

    public class InputAction
    {
        public int id { get; }
        public string name { get; }

        internal InputAction(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class InputMapCategory
    {
        public int id { get; }
        public string name { get; }

        internal InputMapCategory(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    /// <summary>
    /// One player's map for one controller in one category: which element drives which action.
    /// </summary>
    public class ControllerMap
    {
        private readonly List<ActionElementMap> _maps = new List<ActionElementMap>();

        public int id { get; }
        public bool enabled { get; set; }
        public int categoryId { get; }
        public ControllerType controllerType { get; }
        public int controllerId { get; }
        public IList<ActionElementMap> AllMaps => _maps;

        internal ControllerMap(int id, int categoryId, Controller controller, bool enabled)
        {
            this.id = id;
            this.categoryId = categoryId;
            controllerType = controller.type;
            controllerId = controller.id;
            this.enabled = enabled;
        }

        internal void Add(ActionElementMap map) => _maps.Add(map);
    }

    public class ActionElementMap
    {
        public int actionId { get; }
        public int elementIdentifierId { get; }
        public string elementIdentifierName { get; }
        public Pole axisContribution { get; }
        public KeyCode keyCode { get; }
        public ModifierKey modifierKey1 { get; }
        public ModifierKey modifierKey2 { get; }
        public ModifierKey modifierKey3 { get; }
        public bool enabled { get; set; } = true;

        internal ActionElementMap(int actionId, Controller.Element element, Pole axisContribution, KeyCode keyCode,
            ModifierKey modifierKey1, ModifierKey modifierKey2, ModifierKey modifierKey3)
        {
            this.actionId = actionId;
            elementIdentifierId = element.id;
            elementIdentifierName = element.name;
            this.axisContribution = axisContribution;
            this.keyCode = keyCode;
            this.modifierKey1 = modifierKey1;
            this.modifierKey2 = modifierKey2;
            this.modifierKey3 = modifierKey3;
        }

        public static implicit operator ControllerElementTarget(ActionElementMap map)
        {
            return new ControllerElementTarget(map.elementIdentifierId);
        }
    }

    public struct InputActionSourceData
    {
        public Controller controller { get; }
        public ControllerType controllerType => controller.type;

        internal InputActionSourceData(Controller controller)
        {
            this.controller = controller;
        }
    }

    /// <summary>What an input event delegate receives: the action, its player and its value this frame.</summary>
    public struct InputActionEventData
    {
        private readonly Player _player;

        public int playerId => _player.id;
        public int actionId { get; }
        public string actionName => ReInput.mapping.GetAction(actionId).name;
        public InputActionEventType eventType { get; }
        public UpdateLoopType updateLoop => UpdateLoopType.Update;

        internal InputActionEventData(Player player, int actionId, InputActionEventType eventType)
        {
            _player = player;
            this.actionId = actionId;
            this.eventType = eventType;
        }

        public float GetAxis() => _player.GetAxis(actionId);

        /// <summary>No sources (null) when the event has no player, as the default event data an on-screen button passes.</summary>
        public IList<InputActionSourceData> GetCurrentInputSources() => _player?.GetCurrentInputSources(actionId);

        public bool IsCurrentInputSource(ControllerType controllerType)
        {
            foreach (var source in GetCurrentInputSources())
            {
                if (source.controllerType == controllerType)
                    return true;
            }
            return false;
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }

        internal ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }
    }
}
