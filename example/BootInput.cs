// The boot scene's input objects: Rewired's input manager with the input configuration
// (the actions the game's input code names, mapped on the keyboard in the "Default" and "Menu"
// categories, and the building's on the mouse), an event system, the pointer type manager with its Rewired setter, and the
// controller-meta and control-map handlers, each with the serialized values the scene would give
// it. PointerTypeManager, CSTouchInput and PointerTypeSetter_Rewired also run their
// [RuntimeInitializeOnLoadMethod]s, which the start calls.
using System.Collections.Generic;
using Rewired;
using Rewired.Data;
using Rewired.Data.Mapping;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using static SceneData;

static class BootInput
{
    static readonly (string action, KeyCode key)[] Keys =
    {
        ("Submit", KeyCode.Return), ("Up", KeyCode.UpArrow), ("Down", KeyCode.DownArrow),
        ("Left", KeyCode.LeftArrow), ("Right", KeyCode.RightArrow),
    };

    /// <summary>Actions on the mouse's buttons (Rewired's element 3 is the left button, 4 the right one).</summary>
    static readonly (string action, int button)[] MouseButtons = { ("SelectBrick", 3), ("GrabBrick", 3), ("RemoveBrick", 4) };

    public static void Build()
    {
        var input = new GameObject("Input");
        input.SetActive(false);
        Set(input.AddComponent<Rewired.InputManager>(), "_userData", Configuration());
        input.AddComponent<EventSystem>();
        input.AddComponent<PointerTypeManager>();
        input.AddComponent<PointerTypeSetter_Rewired>();
        var meta = input.AddComponent<RewiredControllerMetaHandler>();
        Set(meta, "metaTables", new List<RewiredControllerMetaHandler.RewiredInputActionControllerMetaHanderMetaTable>());
        Set(meta, "hardwareVibrationProfiles", new GenericDictionary<HardwareJoystickMap, VibrationImpulseHardwareProfile>());
        input.AddComponent<RewiredControllerMapHandler>();
        input.SetActive(true);
    }

    static UserData Configuration()
    {
        var data = new UserData();
        data.actions.AddRange(new[] { "Submit", "Up", "Down", "Left", "Right", "Horizontal", "Vertical", "CursorHorizontal", "CursorVertical",
            "SelectBrick", "GrabBrick", "RemoveBrick", "Cancel", "MoveBrick" });
        data.mapCategories.Add("Menu");
        foreach (var category in data.mapCategories)
        {
            var map = new UserData.ControllerMapData { controllerType = ControllerType.Keyboard, category = category };
            foreach (var (action, key) in Keys)
            {
                map.elements.Add(new UserData.ActionElementMapData { action = action, keyCode = key });
            }
            data.maps.Add(map);
        }
        // The building's mouse: the left button selects and grabs a brick, the right one removes it.
        var mouse = new UserData.ControllerMapData { controllerType = ControllerType.Mouse };
        foreach (var (action, button) in MouseButtons)
        {
            mouse.elements.Add(new UserData.ActionElementMapData { action = action, elementId = button });
        }
        data.maps.Add(mouse);
        return data;
    }
}
