/*
 * Table used only for specific hardware joysticks, matched by GUID or by runtime or editor
 * controller name, and able to swap the controls prefab per hardware type. Both methods take
 * controller meta as "guid;name", with a parsable GUID first and at least two ';'-separated parts.
 */
using ZALVETIA.Essentials;
using Rewired.Data.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class ControllerMetaTable_HardwareJoystickMap : ControllerMetaTable
    {
        [SerializeField] 
        [Tooltip("Table is only valid for the given joysticks. (It may be selected by the system even if no matching joystick if it is configured as the last fallback table)")]
        private List<HardwareJoystickMap> joystickMaps = null;
        [SerializeField] 
        [Tooltip("Controls Prefab overrides for specific hardware types covered by this table")]
        private GenericDictionary<HardwareJoystickMap, GameObject> controlsPrefabOverrides;
        [SerializeField] 
        [Tooltip("Empty: Default Rules. i.e. \"SwitchRules\" for switch button mapping")]
        private string rewiredActionRuleset = null;

        public string RewiredActionRuleset => rewiredActionRuleset;

        /// <summary>
        /// A table with no non-null joystick maps is unnamed and acts as a catch-all.
        /// </summary>
        public override bool IsNamedController => joystickMaps != null && joystickMaps.Count(x => x != null) > 0;

        public override bool IsValidForController(string controllerMeta)
        {

            string[] arrayMeta = controllerMeta.Split(';');
            System.Guid metaGuid = new System.Guid(arrayMeta[0]);

            string name = arrayMeta[1];

            // Unnamed tables accept every controller; named ones match on GUID or either
            // controller name.
            return !IsNamedController  || joystickMaps.Any(x => x != null && x.Guid == metaGuid) || joystickMaps.Any(x => x != null && (x.ControllerName == name || x.EditorControllerName == name));
        }

        public override UnityEngine.GameObject GetControlsPrefab(string controllerMeta)
        {
            string[] arrayMeta = controllerMeta.Split(';');
            System.Guid metaGuid = new System.Guid(arrayMeta[0]);

            HardwareJoystickMap hjm = null;

            // GUID match wins over a name match; with neither, or no stored prefab,
            // defaultControlsPrefab is returned.
            hjm = controlsPrefabOverrides.Keys.FirstOrDefault(x => x.Guid == metaGuid);

            string name = arrayMeta[1];

            if (hjm == null)
            {
                hjm = controlsPrefabOverrides.Keys.FirstOrDefault(x => x.ControllerName == name || x.EditorControllerName == name);
            }

            if (hjm == null)
            {
                return defaultControlsPrefab;
            }

            if (!controlsPrefabOverrides.TryGetValue(hjm, out GameObject prefab))
            {
                return defaultControlsPrefab;
            }

            return prefab;
        }
    }
}
