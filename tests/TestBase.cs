using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rewired.Data;
using Rewired.Data.Mapping;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.FileSystem;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using ZALVETIA.GameSDK.Profiles;

namespace Tests
{
    /// <summary>
    /// For tests that touch the Unity stand-in: each starts from an empty scene. Objects are built
    /// under an inactive root with their serialized fields set, then activated, as a scene is loaded.
    /// </summary>
    [Collection("Unity")]
    public abstract class TestBase
    {
        protected TestBase()
        {
            UnityHost.Reset();
            SceneData.NameLayers();
            // The clock restarts with every test but the game's statics do not: a high frame rate asked for is let go.
            typeof(FrameRateController).GetField("_highUntil", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
            // Nor are the brick configurations that were looked up by id: each test is a run of its own, with its own assets.
            ((System.Collections.IDictionary)typeof(TelroDex.BrickConfigurationsHandler).GetField("configurationsByLegoId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        /// <summary>
        /// An inactive root; activate it with SetActive(true) once its tree is set up.
        /// </summary>
        protected static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        protected static GameObject Child(GameObject parent, string name) => SceneData.Child(parent, name);

        /// <summary>
        /// Adds T and sets the given serialized fields ("name", value, "name", value, …).
        /// </summary>
        protected static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }

        protected static void Set(object target, string field, object value) => SceneData.Set(target, field, value);

        protected static void Frames(int count = 1)
        {
            UnityHost.RunFrames(count);
        }

        /// <summary>
        /// A bool option's config asset with its key and default value.
        /// </summary>
        protected static SavedOptionConfig BoolOption(string key, string defaultValue)
        {
            var config = ScriptableObject.CreateInstance<SavedOptionConfig>();
            config.name = "Option_" + key;
            var settings = new SavedOptionConfig.OptionEntrySettings();
            Set(settings, "defaultValue", defaultValue);
            Set(config, "optionKey", key);
            Set(config, "settings", settings);
            Set(config, "overrideSettings", new List<SavedOptionConfig.PlatformOptionEntries>());
            return config;
        }

        /// <summary>
        /// The path of a folder under the system's temp folder, removed if it is there.
        /// </summary>
        protected static string EmptyFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "TelroDexTests", name);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            return folder;
        }

        /// <summary>
        /// An emptied data folder for the game; returns its path.
        /// </summary>
        protected static string DataFolder(string name)
        {
            string folder = EmptyFolder(name);
            UnityHost.SetDataFolder(folder);
            return folder;
        }

        protected static string ProfileFile => Path.Combine(Application.persistentDataPath, "Profile.dat");

        /// <summary>
        /// The boot scene's profile services on <paramref name="root"/>: services provider, app state, the file
        /// system on disk, config and the profiles handler.
        /// </summary>
        protected static ProfilesHandler ProfileServices(GameObject root)
        {
            root.AddComponent<HierarchyServicesProvider>();
            root.AddComponent<AppStateHandler>();
            Add<FileSystem>(Child(root, "FileSystem"), "implementation", ScriptableObject.CreateInstance<MonoFileSystemHandler>());
            Add<Config_GameSDK>(Child(root, "Config"));
            return Add<ProfilesHandler>(Child(root, "Profiles"));
        }

        /// <summary>
        /// The boot scene's input objects on <paramref name="go"/>: Rewired's input manager with <paramref name="data"/>,
        /// the event system, the pointer type and the controller-meta and control-map handlers.
        /// </summary>
        protected static void InputServices(GameObject go, UserData data)
        {
            Add<Rewired.InputManager>(go, "_userData", data, "_dontDestroyOnLoad", false);
            go.AddComponent<EventSystem>();
            go.AddComponent<PointerTypeManager>();
            Add<RewiredControllerMetaHandler>(go,
                "metaTables", new List<RewiredControllerMetaHandler.RewiredInputActionControllerMetaHanderMetaTable>(),
                "hardwareVibrationProfiles", new GenericDictionary<HardwareJoystickMap, VibrationImpulseHardwareProfile>());
            go.AddComponent<RewiredControllerMapHandler>();
        }
    }
}
