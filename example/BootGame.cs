// The game's start, played as Unity plays it. RegisterScenes adds the build's scenes after the
// boot scene by the names the game's code uses: the startup scene, the loading screen, the physics scene, the
// tracker's consent scene (its Yes and No buttons) and the worlds' scenes (blank placeholders for their art;
// the hub holds BootBuilding's construction spot and its simulation, with the assets made here once).
// Build fills the boot scene: the boot objects of the other parts (framework, platform and save services,
// input, instruction machine, log overlay, Razer Chroma), the cursor, the consistent services stepper, the
// game's profiles (world, reward, sandbox, constructions), the world bindings and LoadSceneOnEnable, which loads the startup scene once the splash
// is over. The boot objects live as long as the game (DontDestroyOnLoad). The startup scene holds
// SingleSceneHandler with the hub World: it picks the last played world from the profile (the hub on the
// first start), loads its scene behind the loading screen, raises SceneSwapComplete and saves the profile;
// then Done is true.
using Type = System.Type;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TelroDex;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using ZALVETIA.GameSDK.Profiles;
using ZALVETIA.Tracker;
using static SceneData;

static class BootGame
{
    public const string StartupScene = "2GameStartupScene";
    public const string LoadingScene = "1GameLoadingScene";
    public const string PhysicsScene = "PhyiscsScene";
    public const string ConsentScene = "TrackerUserConsent";
    public static readonly string[] WorldScenes = { "Hub", "Castle" };

    static readonly List<World> worlds = new List<World>();
    static SingleSceneHandler handler;
    static string swappedTo;
    static bool saved;

    /// <summary>True once the handler has swapped to a world's scene and has saved the profile after it.</summary>
    public static bool Done => saved && ProfilesHandler.instance.ProfileState == ProfilesHandler.State.Loaded && ProfileFile != null;

    /// <summary>The profile file the file system wrote under persistentDataPath (in the user's folder), or null.</summary>
    public static string ProfileFile => Directory.Exists(Application.persistentDataPath)
        ? Directory.GetFiles(Application.persistentDataPath, ProfileStorage.serializedProfileFilename, SearchOption.AllDirectories).FirstOrDefault()
        : null;

    public static void RegisterScenes()
    {
        swappedTo = null;
        saved = false;
        handler = null;
        worlds.Clear();
        BootBuilding.MakeAssets();
        UnityHost.RegisterScene(StartupScene, scene => BuildStartupScene());
        UnityHost.RegisterScene(LoadingScene, scene => new GameObject("LoadingScreen"));
        UnityHost.RegisterScene(PhysicsScene, null);
        // The tracker asks for the player's consent in this additive scene; the startup scene's single load closes it.
        UnityHost.RegisterScene(ConsentScene, scene =>
        {
            var window = new GameObject("ConsentWindow");
            window.SetActive(false);
            foreach (bool approve in new[] { true, false })
            {
                var button = Child(window, approve ? "Yes" : "No");
                button.AddComponent<Button>();
                Set(button.AddComponent<TrackerUserConsentButton>(), "approve", approve);
            }
            window.SetActive(true);
        });
        foreach (string world in WorldScenes)
        {
            UnityHost.RegisterScene(world, scene =>
            {
                new GameObject(scene.name + "Terrain");
                // The hub holds a construction spot.
                if (scene.name == WorldScenes[0])
                {
                    BootBuilding.BuildSpot();
                }
            });
            worlds.Add(World(world));
        }
    }

    public static void Build()
    {
        // The handler logs the scene's load time right after it has saved the profile.
        Application.logMessageReceived += (message, stack, type) => saved |= swappedTo != null && message.Contains($"Scene \"{swappedTo}\" loaded in");
        BootScene.Build();
        BootServices.Build();
        BootSceneRest.Build();
        BootMedia.Build();
        BootInput.Build();
        // The input services are found from anywhere, as the game's services are.
        GameObject.Find("Input").AddComponent<HierarchyServicesProvider>();
        BootInstructions.Build();
        BootChroma.Build();

        var game = new GameObject("Game");
        game.SetActive(false);
        game.AddComponent<HierarchyServicesProvider>();
        Child(game, "Config_Lego").AddComponent<Config_Lego>();
        var cursor = Child(game, "Cursor");
        cursor.AddComponent<CursorInputDelegator_Rewired>();
        cursor.AddComponent<CursorPosition>();
        cursor.AddComponent<CursorPositionSnapper>();
        var stepper = Child(game, "ConsistentServicesStepper").AddComponent<ConsistentServicesStepper>();
        Set(stepper, "simulatingLayerStates", new List<LayerState> { new LayerState("ConstructionSpot", "SimulateMode") });
        // Leaving simulate mode (back to build mode) stops the simulation and restores the spot; no state of the game pauses it.
        Set(stepper, "pauseLayerStates", new List<LayerState>());
        Set(stepper, "resetLayerStateTransitions", new List<LayerStateTransition> { LayerStateTransition.FromSpecificToAnyBut(new LayerState("ConstructionSpot", "SimulateMode")) });
        Set(Child(game, "WorldProfile").AddComponent<WorldProfile>(), "worlds", worlds);
        Child(game, "RewardProfile").AddComponent<RewardProfile>();
        Child(game, "SandboxProfile").AddComponent<SandboxProfile>();
        Child(game, "ConstructionsProfile").AddComponent<ConstructionsProfile>();
        Set(Child(game, "CurrentWorld").AddComponent<WorldDefaultValueRootBinding>(), "_injectName", "CurrentWorld");
        Set(Child(game, "SelectedWorld").AddComponent<WorldDefaultValueRootBinding>(), "_injectName", "SelectedWorld");
        Set(Child(game, "CurrentWorldSceneName").AddComponent<StringRootBinding>(), "_injectName", "CurrentWorldSceneName");
        var loader = Child(game, "LoadStartupScene").AddComponent<LoadSceneOnEnable>();
        Set(loader, "sceneName", StartupScene);
        Set(loader, "async", true);
        Set(loader, "loadDelay", 0f);
        game.SetActive(true);

        // The boot scene's objects live as long as the game.
        Scene boot = SceneManager.GetActiveScene();
        foreach (Transform transform in Object.FindObjectsOfType<Transform>(true))
        {
            if (transform.parent == null && transform.gameObject.scene == boot)
            {
                Object.DontDestroyOnLoad(transform.gameObject);
            }
        }
    }

    /// <summary>The startup scene: the scene handler with its hub world, kept for the whole game.</summary>
    static void BuildStartupScene()
    {
        var go = new GameObject("SingleSceneHandler");
        go.SetActive(false);
        handler = go.AddComponent<SingleSceneHandler>();
        Set(handler, "currentWorldBindingName", "CurrentWorld");
        Set(handler, "selectedWorldBindingName", "SelectedWorld");
        Set(handler, "currentWorldSceneNameBindingName", "CurrentWorldSceneName");
        Set(handler, "hubWorld", worlds[0]);
        Set(handler, "gameStartupScene", Reference(StartupScene));
        Set(handler, "loadingScene", Reference(LoadingScene));
        Set(handler, "autoLoadLastWorld", true);
        handler.SceneSwapComplete += (success, worldChanged, lastScene) =>
        {
            Debug.Log($"[BootGame] SceneSwapComplete: success {success}, world changed {worldChanged}, left {lastScene}, now in {handler.ActiveSceneName}");
            swappedTo = success ? handler.ActiveSceneName : null;
        };
        // Its instruction handlers sit beside it.
        foreach (Type type in new[] { typeof(SingleSceneHandlerStartLoadWorldInstructionHandler), typeof(SingleSceneHandlerStartLoadSceneInstructionHandler), typeof(SingleSceneHandlerAwaitSceneSwapInstructionHandler) })
        {
            string instruction = type.Name.Replace("InstructionHandler", "");
            Set(Child(go, instruction).AddComponent(type), "_instructionName", instruction);
        }
        Object.DontDestroyOnLoad(go);
        go.SetActive(true);
        handler.StartCoroutine(LogLastWorld());
    }

    /// <summary>Logs the world the profile names once it has loaded (after the user has signed in).</summary>
    static IEnumerator LogLastWorld()
    {
        yield return new WaitUntil(() => ProfilesHandler.instance.ProfileState == ProfilesHandler.State.Loaded);
        string lastWorld = Object.FindObjectOfType<WorldProfile>().SerializedWorlds?.lastWorld;
        Debug.Log($"[BootGame] startup scene; last played world in the profile: {(string.IsNullOrEmpty(lastWorld) ? "none (first start)" : lastWorld)}");
    }

    static World World(string name)
    {
        var world = ScriptableObject.CreateInstance<World>();
        world.name = name;
        Set(world, "_worldName", name);
        Set(world, "_worldNameLokaKey", "LC_World_" + name);
        Set(world, "_scenes", new List<SceneReference> { Reference(name) });
        return world;
    }

    static SceneReference Reference(string sceneName)
    {
        var reference = new SceneReference();
        Set(reference, "scenePath", "Assets/Scenes/" + sceneName + ".unity");
        return reference;
    }
}
