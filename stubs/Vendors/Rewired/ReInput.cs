// Stand-in for Rewired's ReInput (namespace Rewired): the entry to players, controllers, mapping
// and touch settings, and the input events. The InputManager component initializes it from its
// configuration and runs one input update per frame: read the devices, raise
// InputSourceUpdateEvent, read the custom controllers, work out the players' actions and raise
// their input events.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static bool isReady { get; private set; }
        /// <summary>Null until Rewired is initialized.</summary>
        public static PlayerHelper players { get; private set; }
        public static ControllerHelper controllers { get; private set; }
        public static MappingHelper mapping { get; private set; }
        public static TouchInputHelper touch { get; } = new TouchInputHelper();

        public static event Action InitializedEvent;
        public static event Action InputSourceUpdateEvent;
        public static event Action ShutDownEvent;
        /// <summary>
        /// Nothing in this class invokes this event, and a C# event can only be raised from its own
        /// class, so this stub never raises it; Rewired raises it when a controller connects.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        internal static void Initialize(UserData data)
        {
            mapping = new MappingHelper(data);
            controllers = new ControllerHelper { _data = data };
            players = new PlayerHelper(data.players.Select((name, i) => new Player(i, name, data.actions.Count)).ToList());
            for (int i = 0; i < data.joysticks.Count; i++)
            {
                UserData.JoystickData joystick = data.joysticks[i];
                controllers._joysticks.Add(new Joystick(i, joystick.name,
                    string.IsNullOrEmpty(joystick.hardwareTypeGuid) ? Guid.Empty : new Guid(joystick.hardwareTypeGuid), joystick.supportsVibration));
            }
            for (int i = 0; i < data.customControllers.Count; i++)
            {
                UserData.CustomControllerData custom = data.customControllers[i];
                controllers._customControllers.Add(new CustomController(i, custom.name, custom.tag, custom.buttonCount, custom.axisCount));
            }
            if (players.playerCount > 0)
            {
                Player first = players.GetPlayer(0);
                first.controllers.Keyboard = controllers.Keyboard;
                first.controllers.Mouse = controllers.Mouse;
                foreach (Controller controller in controllers._joysticks.Cast<Controller>().Concat(controllers._customControllers))
                {
                    first.controllers.Add(controller);
                }
            }
            foreach (Player player in players.Players)
            {
                foreach (Controller controller in player.controllers.All)
                {
                    LoadMaps(data, player, controller);
                }
                player.controllers.maps.layoutManager.ruleSets.AddRange(data.layoutRuleSets.Select(x => new ControllerMapLayoutManager.RuleSet { tag = x, enabled = true }));
            }
            isReady = true;
            InitializedEvent?.Invoke();
        }

        internal static void LoadMaps(Player player, Controller controller) => LoadMaps(controllers._data, player, controller);

        private static void LoadMaps(UserData data, Player player, Controller controller)
        {
            foreach (UserData.ControllerMapData mapData in data.maps.Where(x => x.controllerType == controller.type))
            {
                InputMapCategory category = mapping.GetMapCategory(mapData.category);
                if (category == null)
                {
                    Debug.LogError("Rewired: no map category named " + mapData.category);
                    continue;
                }
                var map = new ControllerMap(player.controllers.maps.GetAllMaps().Count(), category.id, controller, mapData.enabled);
                foreach (UserData.ActionElementMapData element in mapData.elements)
                {
                    InputAction action = mapping.GetAction(element.action);
                    Controller.Element target = controller.GetElement(controller.type == ControllerType.Keyboard ? (int)element.keyCode : element.elementId);
                    if (action == null || target == null)
                    {
                        Debug.LogError($"Rewired: cannot map {element.action} on {controller.name}");
                        continue;
                    }
                    map.Add(new ActionElementMap(action.id, target, element.axisContribution, element.keyCode,
                        element.modifierKey1, element.modifierKey2, element.modifierKey3));
                }
                player.controllers.maps.Add(map);
            }
        }

        internal static void Update()
        {
            foreach (Controller controller in controllers.All.Where(x => !(x is CustomController)))
            {
                controller.Poll();
            }
            InputSourceUpdateEvent?.Invoke();
            foreach (CustomController controller in controllers._customControllers)
            {
                controller.Poll();
            }
            foreach (Player player in players.Players)
            {
                player.UpdateActions();
            }
            foreach (Player player in players.Players)
            {
                player.RaiseInputEvents();
            }
        }

        internal static void ShutDown()
        {
            isReady = false;
            ShutDownEvent?.Invoke();
            players = null;
            controllers = null;
            mapping = null;
        }

        public sealed class PlayerHelper
        {
            private readonly List<Player> _players;

            public int playerCount => _players.Count;
            public IList<Player> Players => _players;
            /// <summary>The stand-in has no system player, so these are the same players.</summary>
            public IList<Player> AllPlayers => _players;

            internal PlayerHelper(List<Player> players)
            {
                _players = players;
            }

            public Player GetPlayer(int playerId) => playerId >= 0 && playerId < _players.Count ? _players[playerId] : null;
        }

        public sealed class ControllerHelper
        {
            internal readonly List<Joystick> _joysticks = new List<Joystick>();
            internal readonly List<CustomController> _customControllers = new List<CustomController>();
            internal UserData _data;
            private int _nextCustomId;

            public Keyboard Keyboard { get; } = new Keyboard();
            public Mouse Mouse { get; } = new Mouse();
            /// <summary>
            /// This stub fills the list from the configuration's joysticks at initialization; in
            /// Rewired it holds the joysticks actually connected.
            /// </summary>
            public IList<Joystick> Joysticks => _joysticks;

            internal IEnumerable<Controller> All => new Controller[] { Keyboard, Mouse }.Concat(_joysticks).Concat(_customControllers);

            /// <summary>A new custom controller from the configuration's custom controller at sourceId; null if there is none.</summary>
            public CustomController CreateCustomController(int sourceId)
            {
                if (sourceId < 0 || sourceId >= _data.customControllers.Count)
                {
                    Debug.LogError("Rewired: no custom controller with source id " + sourceId);
                    return null;
                }
                UserData.CustomControllerData custom = _data.customControllers[sourceId];
                _nextCustomId = Math.Max(_nextCustomId, _customControllers.Count);
                var controller = new CustomController(_nextCustomId++, custom.name, custom.tag, custom.buttonCount, custom.axisCount);
                _customControllers.Add(controller);
                return controller;
            }

            public void DestroyCustomController(CustomController controller)
            {
                _customControllers.Remove(controller);
                foreach (Player player in ReInput.players.Players)
                {
                    player.controllers.RemoveController(controller);
                }
            }
        }

        public sealed class MappingHelper
        {
            private readonly List<InputAction> _actions;
            private readonly List<InputMapCategory> _categories;

            internal MappingHelper(UserData data)
            {
                _actions = data.actions.Select((name, i) => new InputAction(i, name)).ToList();
                _categories = data.mapCategories.Select((name, i) => new InputMapCategory(i, name)).ToList();
            }

            public InputAction GetAction(int actionId) => actionId >= 0 && actionId < _actions.Count ? _actions[actionId] : null;

            public InputAction GetAction(string actionName) => _actions.FirstOrDefault(x => x.name == actionName);

            public InputMapCategory GetMapCategory(int categoryId) => categoryId >= 0 && categoryId < _categories.Count ? _categories[categoryId] : null;

            public InputMapCategory GetMapCategory(string categoryName) => _categories.FirstOrDefault(x => x.name == categoryName);
        }

        public sealed class TouchInputHelper
        {
            /// <summary>Hands on to Unity's setting.</summary>
            public bool simulateMouseWithTouches
            {
                get => Input.simulateMouseWithTouches;
                set => Input.simulateMouseWithTouches = value;
            }
        }
    }
}
