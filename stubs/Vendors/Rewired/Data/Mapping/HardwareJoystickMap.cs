// Stand-in for Rewired's Rewired.Data.Mapping.HardwareJoystickMap: the asset that names a joystick
// type by its hardware GUID and controller names.
using System;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    public class HardwareJoystickMap : ScriptableObject
    {
        [SerializeField] private string _guid;
        [SerializeField] private string _controllerName;
        [SerializeField] private string _editorControllerName;

        public Guid Guid => string.IsNullOrEmpty(_guid) ? Guid.Empty : new Guid(_guid);
        public string ControllerName => _controllerName;
        public string EditorControllerName => _editorControllerName;
    }
}
