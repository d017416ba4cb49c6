// NOT a Unity type: the stand-in's own addition, for the host only (example/ and tests/). It plays the
// part of Unity's player: sets the data folder, runs [RuntimeInitializeOnLoadMethod]s, registers and
// loads scenes (built in code), runs frames, and resets everything between tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityHost
    {
        /// <summary>persistentDataPath = root/persistent, streamingAssetsPath = root/streaming, temporaryCachePath = root/temp, dataPath = root/data.</summary>
        public static void SetDataFolder(string root) => Application.SetDataFolder(root);

        /// <summary>companyName, productName and version as the build settings would give them.</summary>
        public static void SetProduct(string companyName, string productName, string version)
        {
            Application._companyName = companyName;
            Application._productName = productName;
            Application._version = version;
        }

        /// <summary>Names a user layer (8-31) as the project's Tags and Layers settings do; LayerMask.NameToLayer finds it.</summary>
        public static void SetLayerName(int layer, string name) => LayerMask.LayerNames[layer] = name;

        public static void SetSystemLanguage(SystemLanguage language) => Application._systemLanguage = language;

        /// <summary>
        /// Calls the static [RuntimeInitializeOnLoadMethod] methods (any access level) of the assemblies
        /// (all loaded ones if none are given). beforeSceneLoad true: SubsystemRegistration,
        /// AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad in that order; false: AfterSceneLoad.
        /// </summary>
        public static void RunRuntimeInitializeOnLoadMethods(bool beforeSceneLoad, params Assembly[] assemblies)
        {
            Engine.EnsureMainThread();
            if (assemblies == null || assemblies.Length == 0)
            {
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
            }
            RuntimeInitializeLoadType[] order = beforeSceneLoad
                ? new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad }
                : new[] { RuntimeInitializeLoadType.AfterSceneLoad };
            var methods = new List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>>();
            foreach (Assembly assembly in assemblies.Distinct())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types.Where(t => !t.ContainsGenericParameters))
                {
                    try
                    {
                        foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                            if (attribute != null && method.GetParameters().Length == 0)
                            {
                                methods.Add(new KeyValuePair<RuntimeInitializeLoadType, MethodInfo>(attribute.loadType, method));
                            }
                        }
                    }
                    catch (Exception e) when (e is TypeLoadException || e is System.IO.FileNotFoundException)
                    {
                    }
                }
            }
            foreach (RuntimeInitializeLoadType loadType in order)
            {
                foreach (MethodInfo method in methods.Where(m => m.Key == loadType).Select(m => m.Value))
                {
                    Engine.Call(null, method);
                }
            }
        }

        /// <summary>Adds a scene to the build settings (build index = registration order); build creates its objects.</summary>
        public static void RegisterScene(string name, Action<Scene> build) => SceneManager.Register(name, build);

        /// <summary>Loads build index 0 now (as the player does at start): builder, Awake/OnEnable, sceneLoaded.</summary>
        public static Scene LoadFirstScene() => SceneManager.LoadNow(0, LoadSceneMode.Single);

        /// <summary>Loads a registered scene now instead of at the next frame.</summary>
        public static Scene LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single) => SceneManager.LoadNow(SceneManager.IndexOf(name), mode);

        /// <summary>
        /// Runs build with Awake/OnEnable held back until it returns, as a scene load does, so the
        /// serialized fields set in build are in place when the components wake. New objects go to the
        /// active scene.
        /// </summary>
        public static void Build(Action build)
        {
            Engine.EnsureMainThread();
            Engine.Suspend();
            try
            {
                build();
            }
            finally
            {
                Engine.Resume();
            }
        }

        /// <summary>A GameObject that is an asset (a prefab): in no scene, never awake; Instantiate clones it into the scene.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, false);

        /// <summary>Makes Resources.Load(path) return the asset. A GameObject becomes an asset (out of its scene, like a prefab).</summary>
        public static void RegisterResource(string path, Object asset)
        {
            if (asset is GameObject go && go._scene != null && go.transform.parent == null)
            {
                SceneManager.MoveToScene(go, null);
            }
            Resources.Register(path, asset);
        }

        /// <summary>The host's frame time in seconds (unscaled); Time advances by it each frame. Default 1/60.</summary>
        public static float FrameTime
        {
            get => Time.FrameTime;
            set => Time.FrameTime = value;
        }

        /// <summary>When true, each frame calls OnGUI on active behaviours (through OnGUIDriver if set).</summary>
        public static bool CallOnGUI
        {
            get => Engine.CallOnGUI;
            set => Engine.CallOnGUI = value;
        }

        /// <summary>Optional: wraps the OnGUI pass (e.g. to run it once per IMGUI event); receives the pass to run.</summary>
        public static Action<Action> OnGUIDriver
        {
            get => Engine.OnGUIDriver;
            set => Engine.OnGUIDriver = value;
        }

        /// <summary>
        /// One frame: pump the main-thread SynchronizationContext, then the player loop: pending scene
        /// loads, Start, FixedUpdate steps (+ WaitForFixedUpdate), Update, coroutines and Invoke, LateUpdate,
        /// OnGUI, WaitForEndOfFrame; then the frame's Destroy calls, screen changes and an accepted Quit.
        /// Systems injected with PlayerLoop.SetPlayerLoop run in their place.
        /// </summary>
        public static void RunFrame() => Engine.RunFrame();

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Runs frames until condition is true (checked before each frame); false if maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                RunFrame();
            }
            return condition();
        }

        /// <summary>Set once Application.Quit was accepted (its quit sequence runs at the end of that frame).</summary>
        public static bool QuitRequested => Application.QuitRequested;

        public static void SetScreen(int width, int height) => Screen.SetSize(width, height);

        /// <summary>Sends OnApplicationPause(paused) to the active behaviours.</summary>
        public static void SetPaused(bool paused) => Engine.SendToAll("OnApplicationPause", paused);

        /// <summary>Sends OnApplicationFocus(focus) and raises Application.focusChanged.</summary>
        public static void SetFocus(bool focus) => Application.SetFocus(focus);

        public static void RaiseLowMemory() => Application.RaiseLowMemory();

        /// <summary>
        /// Destroys every object (OnDisable/OnDestroy run), forgets scenes and their registrations, pending
        /// work, Resources, PlayerPrefs held in memory, the fed input, Application/SceneManager event handlers, the player
        /// loop and the clocks, so the next test starts from one empty active scene. The data folder stays.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.ResetAll();
            LowLevel.PlayerLoop.Reset();
            Time.Reset();
            Application.Reset();
            Screen.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            InputStandIn.Reset();
        }
    }
}
