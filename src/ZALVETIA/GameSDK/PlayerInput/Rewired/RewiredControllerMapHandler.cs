/*
 * Singleton that decides which Rewired controller maps are live for every player: only maps of one
 * category are enabled, a list of action names is switched off on top of that, and a joystick
 * layout rule set is chosen. The active category is static, so SetControllerMaps can record it
 * before an instance exists; AwakeEx then applies it, and connecting a joystick reapplies it.
 * Disabled action names persist across category changes because each category update disables
 * their element maps again. ControllerMapChanged fires after a category update or through
 * RaiseChangedEvent, and visibility and selectable components listen to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;
using ControllerType = Rewired.ControllerType;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;
    public class RewiredControllerMapHandler : SingletonInitializationBehaviour<RewiredControllerMapHandler>
    {
        /// <summary>
        /// Used when the rule set name reported for joysticks is null or empty.
        /// </summary>
        const string DEFAULT_RULESET_NAME = "Default";
        
        /// <summary>
        /// Static so the category outlives any instance and can be stored while no instance exists;
        /// null or empty means nothing is pending for AwakeEx.
        /// </summary>
        static string activeMappingCategory;

        [SerializeField] bool logUpdateControllerMap;

        [NonSerialized] private string _activeLayoutRuleset;

        private string ActiveLayoutRuleset
        {
            get { return _activeLayoutRuleset; }
            // Normalises null or empty to the default name and skips the costly apply when the
            // value is unchanged, so repeated assignments on every controller change are cheap.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = DEFAULT_RULESET_NAME;
                }
                if (_activeLayoutRuleset == value)
                {
                    return;
                }
                _activeLayoutRuleset = value;
                ApplyLayoutRuleset(value);
            }
        }

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            
            ReInput.ControllerConnectedEvent += OnControllerConnected;

            // Applies a category that SetControllerMaps stored before this instance existed.
            if (!string.IsNullOrEmpty(activeMappingCategory))
            {
                UpdateControllerMapCategories(activeMappingCategory);
            }
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            
            ReInput.ControllerConnectedEvent -= OnControllerConnected;

            // An empty category disables every map for every player and clears the stored
            // category, so no maps stay active once the handler is gone.
            UpdateControllerMapCategories("");
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                ReInput.players.GetPlayer(i).controllers.AddLastActiveControllerChangedDelegate(LastActiveControllerChanged, ControllerType.Joystick);
            }
            
            // Picks the rule set right away instead of waiting for the first
            // last-active-controller change.
            ActiveLayoutRuleset = RewiredControllerMetaHandler.GetJoystickRuleset();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            // Skips unregistering when ReInput is no longer ready.
            if (ReInput.isReady)
            {
                for (int i = 0; i < ReInput.players.playerCount; i++)
                {
                    ReInput.players.GetPlayer(i).controllers.RemoveLastActiveControllerChangedDelegate(LastActiveControllerChanged, ControllerType.Joystick);
                }
            }
        }

        private void LastActiveControllerChanged(Player player, Controller controller)
        {
            ActiveLayoutRuleset = RewiredControllerMetaHandler.GetJoystickRuleset();
        }

        private void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            CSDebug.Log($"New Controller connected: {args.controllerType} - {args.controllerId}", this);

            // Only joysticks trigger a reapply; the current category and disabled actions are set
            // again so the new joystick's maps follow the same enabled set.
            if (args.controllerType != ControllerType.Joystick)
            {
                return;
            }

            UpdateControllerMapCategories(activeMappingCategory);
        }

        private void ApplyLayoutRuleset(string ruleSetTag)
        {
            CSDebug.Log("Activating Ruleset for all players: " + ruleSetTag, this);

            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                Player player = ReInput.players.Players[i];

                // Every rule set whose tag equals the given name is enabled and all others are
                // disabled; Apply then makes the layout manager act on that choice.
                player.controllers.maps.layoutManager.ruleSets.ForEach(x => { x.enabled = x.tag == ruleSetTag; });

                player.controllers.maps.layoutManager.Apply();
            }
        }
        
        #region Action Map Enable / Disable

        /// <summary>
        /// Holds action names rather than map ids, each listed once, in the order they were
        /// disabled.
        /// </summary>
        List<string> disabledActionMaps = new List<string>();
        
        public event Action ControllerMapChanged;

        public void DisableActionMap(string actionName)
        {
            // Returns early when AddDistinct reports the name was not added, so a name already
            // disabled is not processed twice.
            if (!disabledActionMaps.AddDistinct(actionName))
            {
                return;
            }
            
            foreach (var player in ReInput.players.AllPlayers)
            {
                foreach (var map in player.controllers.maps.GetAllMaps())
                {
                    foreach (var actionMap in map.AllMaps)
                    {
                        // Matches element maps by the name of their action, so every binding of
                        // that action, across all players and controllers, is turned off.
                        // ControllerMapChanged is not raised here; callers use RaiseChangedEvent.
                        if (ReInput.mapping.GetAction(actionMap.actionId).name == actionName)
                        {
                            actionMap.enabled = false;
                        }
                    }
                }
            }
        }

        public void EnableActionMap(string actionName)
        {
            // Only names previously disabled through this handler are re-enabled; any other name
            // is ignored.
            if(!disabledActionMaps.Contains(actionName))
            {
                return;
            }
            
            disabledActionMaps.Remove(actionName);
            foreach (var player in ReInput.players.AllPlayers)
            {
                foreach (var map in player.controllers.maps.GetAllMaps())
                {
                    foreach (var actionMap in map.AllMaps)
                    {
                        if (ReInput.mapping.GetAction(actionMap.actionId).name == actionName)
                        {
                            actionMap.enabled = true;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Re-enables only the element maps whose action is in the list, then empties the list.
        /// Like the single-name methods, it does not raise ControllerMapChanged.
        /// </summary>
        public void EnableAllAction()
        {
            foreach (var player in ReInput.players.AllPlayers)
            {
                foreach (var map in player.controllers.maps.GetAllMaps())
                {
                    foreach (var actionMap in map.AllMaps)
                    {
                        if (disabledActionMaps.Contains(ReInput.mapping.GetAction(actionMap.actionId).name))
                        {
                            actionMap.enabled = true;
                        }
                    }
                }
            }
            
            disabledActionMaps.Clear();
        }

        /// <summary>
        /// Debug overlay showing a header line and one indented line per disabled name. Rects are
        /// allocated in both passes so the layout matches, but drawing happens only in the render
        /// pass. For example, two names take three lines.
        /// </summary>
        [CheatGuiCustomContent]
        private Cursor DrawDisabledActionMaps(Cursor cursor, bool isRenderPass)
        {
            Rect rect = cursor.Allocate(CheatGui.lineHeight);
            if (isRenderPass)
            {
                GUI.Label(rect, $"-----Disabled ActionMaps: ({disabledActionMaps.Count}):", CheatGui.labelStyle);
            }

            for (var i = 0; i < disabledActionMaps.Count; i++)
            {
                var actionMap = disabledActionMaps[i];
                
                rect = cursor.Allocate(CheatGui.lineHeight);
                if (isRenderPass)
                {
                    rect.x += 20;
                    rect.width -= 20;
                    GUI.Label(rect, actionMap, CheatGui.labelStyle);
                }
            }

            return cursor;
        }

        /// <summary>
        /// Reflects only the disabled-name list and ignores whether the action belongs to the
        /// active category.
        /// </summary>
        public bool ActionEnabled(string actionName)
        {
            return !disabledActionMaps.Contains(actionName);
        }
        
        public void RaiseChangedEvent()
        {
            ControllerMapChanged?.Invoke();
        }

        #endregion
        
        /// <summary>
        /// Returns early when the category is unchanged. Otherwise it applies the category now if
        /// the instance exists, or stores it for AwakeEx to apply.
        /// </summary>
        public static void SetControllerMaps(string map)
        {
            if (activeMappingCategory != null && activeMappingCategory == map)
            {
                return;
            }
            
            if (DoesSingletonInstanceExist())
            {
                instance.UpdateControllerMapCategories(map);
            }
            else
            {
                activeMappingCategory = map;
            }
        }

        private void UpdateControllerMapCategories(string category)
        {
            if (logUpdateControllerMap)
            {
                CSDebug.Log("Setting all players controller maps categories to " + category.Quoted(), this);            
            }
            
            // Stored before the readiness check, so a category requested while ReInput is not
            // ready is still applied on a later Awake or joystick connection.
            activeMappingCategory = category;
            
            if (!ReInput.isReady)
            {
                return;
            }

            foreach (var player in ReInput.players.AllPlayers)
            {
                // Everything is switched off first, so only maps of the requested category end up
                // enabled.
                player.controllers.maps.SetAllMapsEnabled(false);

                // An empty or whitespace category leaves every map disabled.
                if (!string.IsNullOrWhiteSpace(category))
                {
                    player.controllers.maps.SetMapsEnabled(true, category);
                    // Inside the newly enabled maps, element maps of actions in the disabled list
                    // are switched off again, so those actions stay disabled across category
                    // changes.
                    if (disabledActionMaps.Count > 0)
                    {
                        foreach (var map in player.controllers.maps.GetAllMaps())
                        {
                            foreach (var actionMap in map.AllMaps)
                            {
                                if (disabledActionMaps.Contains(ReInput.mapping.GetAction(actionMap.actionId).name))
                                {
                                    actionMap.enabled = false;
                                }
                            }
                        }                        
                    }
                }
            }

            // Reached only when ReInput is ready, so listeners are not notified of a category that
            // is merely stored.
            ControllerMapChanged?.Invoke();

            if (logUpdateControllerMap)
            {
                CSDebug.Log("Finished Setting all players controller maps categories to " + category.Quoted(), this);
            }
        }
    }
}
