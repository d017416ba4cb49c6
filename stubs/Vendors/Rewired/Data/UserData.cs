// Stand-in for Rewired's Rewired.Data.UserData: the input configuration the InputManager holds
// (players, actions, map categories, controller maps, joysticks and custom controllers). The
// stand-in keeps it as plain serialized lists; there is no editor.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired.Data
{
    [Serializable]
    public class UserData
    {
        public List<string> players = new List<string> { "Player0" };
        public List<string> actions = new List<string>();
        public List<string> mapCategories = new List<string> { "Default" };
        /// <summary>Tags of the layout rule sets every player gets.</summary>
        public List<string> layoutRuleSets = new List<string>();
        /// <summary>Maps each player loads for every controller of the map's type.</summary>
        public List<ControllerMapData> maps = new List<ControllerMapData>();
        /// <summary>Joysticks attached at start, all assigned to the first player.</summary>
        public List<JoystickData> joysticks = new List<JoystickData>();
        /// <summary>Custom controllers of the first player.</summary>
        public List<CustomControllerData> customControllers = new List<CustomControllerData>();

        [Serializable]
        public class ControllerMapData
        {
            public ControllerType controllerType;
            public string category = "Default";
            public bool enabled = true;
            public List<ActionElementMapData> elements = new List<ActionElementMapData>();
        }

        [Serializable]
        public class ActionElementMapData
        {
            public string action;
            /// <summary>Element id on the controller; keyboard maps use keyCode instead.</summary>
            public int elementId;
            public KeyCode keyCode;
            public Pole axisContribution;
            public ModifierKey modifierKey1;
            public ModifierKey modifierKey2;
            public ModifierKey modifierKey3;
        }

        [Serializable]
        public class JoystickData
        {
            public string name = "Gamepad";
            public string hardwareTypeGuid;
            public bool supportsVibration = true;
        }

        [Serializable]
        public class CustomControllerData
        {
            public string name;
            public string tag;
            public int buttonCount;
            public int axisCount;
        }
    }
}
