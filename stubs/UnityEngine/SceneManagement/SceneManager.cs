// Stands in for Unity's UnityEngine.SceneManagement.SceneManager and its types. Scenes are registered by
// the host in build order, each with a builder that creates its objects in code; a load takes effect at
// the next frame (an async one honours allowSceneActivation) and builds the scene: its objects get
// Awake/OnEnable once the builder is done, then sceneLoaded is raised. A single load destroys the
// objects of the other loaded scenes, except those under DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    [Flags]
    public enum LocalPhysicsMode
    {
        None = 0,
        Physics2D = 1,
        Physics3D = 2
    }

    [Flags]
    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }

    [Serializable]
    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;

        public LoadSceneParameters(LoadSceneMode mode)
        {
            loadSceneMode = mode;
            localPhysicsMode = LocalPhysicsMode.None;
        }

        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode)
        {
            loadSceneMode = mode;
            localPhysicsMode = physicsMode;
        }
    }

    [Serializable]
    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;

        public CreateSceneParameters(LocalPhysicsMode physicsMode)
        {
            localPhysicsMode = physicsMode;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            // The path is built from the registered name under a fixed Assets/Scenes folder; Unity
            // takes it from the scene entry in the build settings.
            return buildIndex >= 0 && buildIndex < SceneManager._registered.Count ? SceneManager.PathOf(SceneManager._registered[buildIndex].Key) : "";
        }
    }

    public static class SceneManager
    {
        private sealed class Pending
        {
            public SceneData Scene;
            public bool Load;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
            public int Frame;
        }

        private static readonly Dictionary<int, SceneData> _scenes = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> _loaded = new List<SceneData>();
        private static readonly List<Pending> _pending = new List<Pending>();
        internal static readonly List<KeyValuePair<string, Action<Scene>>> _registered = new List<KeyValuePair<string, Action<Scene>>>();
        private static int _nextHandle;
        private static SceneData _active;
        private static SceneData _building;
        private static SceneData _dontDestroyOnLoad;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            ResetAll();
        }

        // ---- the stand-in's bookkeeping

        internal static SceneData Lookup(int handle) => _scenes.TryGetValue(handle, out SceneData data) ? data : null;

        internal static string PathOf(string name) => "Assets/Scenes/" + name + ".unity";

        /// <summary>New objects go to the scene being built, otherwise to the active scene.</summary>
        internal static SceneData SceneForNewObjects => _building ?? _active;

        internal static SceneData DontDestroyOnLoadData => _dontDestroyOnLoad ?? (_dontDestroyOnLoad = NewScene("DontDestroyOnLoad", "", -1, true));

        internal static IEnumerable<SceneData> LoadedWithDontDestroyOnLoad() => _dontDestroyOnLoad != null ? _loaded.Concat(new[] { _dontDestroyOnLoad }) : _loaded;

        internal static void AddRoot(SceneData scene, GameObject go)
        {
            go._scene = scene;
            scene.roots.Add(go);
        }

        internal static void SetSceneOfTree(GameObject go, SceneData scene)
        {
            foreach (GameObject g in Engine.Subtree(go))
            {
                g._scene = scene;
            }
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            if (go.transform.parent != null)
            {
                Debug.LogError("Gameobject is not a root in a scene");
                return;
            }
            if (go._scene == scene)
            {
                return;
            }
            go._scene?.roots.Remove(go);
            SetSceneOfTree(go, scene);
            scene?.roots.Add(go);
            Engine.RefreshHierarchy(go);
        }

        private static SceneData NewScene(string name, string path, int buildIndex, bool loaded)
        {
            var data = new SceneData { handle = ++_nextHandle, name = name, path = path, buildIndex = buildIndex, isLoaded = loaded };
            _scenes[data.handle] = data;
            return data;
        }

        internal static void Register(string name, Action<Scene> build) => _registered.Add(new KeyValuePair<string, Action<Scene>>(name, build));

        internal static int IndexOf(string nameOrPath)
        {
            int index = _registered.FindIndex(r => r.Key == nameOrPath || PathOf(r.Key) == nameOrPath);
            return index >= 0 ? index : _registered.FindIndex(r => string.Equals(r.Key, nameOrPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Forgets every scene and registration; an empty "Untitled" scene is active.</summary>
        internal static void ResetAll()
        {
            _scenes.Clear();
            _loaded.Clear();
            _pending.Clear();
            _registered.Clear();
            _building = null;
            _dontDestroyOnLoad = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            _active = NewScene("Untitled", "", -1, true);
            _loaded.Add(_active);
        }

        private static Pending Request(int buildIndex, string nameForError, LoadSceneMode mode)
        {
            if (buildIndex < 0 || buildIndex >= _registered.Count)
            {
                Debug.LogError("Scene '" + nameForError + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            string name = _registered[buildIndex].Key;
            var pending = new Pending
            {
                Scene = NewScene(name, PathOf(name), buildIndex, false),
                Load = true,
                Mode = mode,
                Operation = new AsyncOperation(),
                Frame = Time.frameCount
            };
            _pending.Add(pending);
            return pending;
        }

        /// <summary>Loads and unloads that were asked for in an earlier frame (called at the frame's start).</summary>
        internal static void ProcessPending()
        {
            while (_pending.Count > 0)
            {
                Pending pending = _pending[0];
                if (pending.Frame >= Time.frameCount)
                {
                    return;
                }
                if (pending.Load && !pending.Operation.allowSceneActivation)
                {
                    pending.Operation._progress = 0.9f;
                    return;
                }
                _pending.RemoveAt(0);
                if (pending.Load)
                {
                    Load(pending.Scene, pending.Mode);
                }
                else
                {
                    Unload(pending.Scene);
                }
                pending.Operation.Complete();
            }
        }

        /// <summary>Loads a registered scene now: runs its builder inside it, then Awake/OnEnable, then sceneLoaded.</summary>
        internal static Scene LoadNow(int buildIndex, LoadSceneMode mode)
        {
            Engine.EnsureMainThread();
            Pending pending = Request(buildIndex, buildIndex.ToString(), mode);
            if (pending == null)
            {
                return default;
            }
            _pending.Remove(pending);
            Load(pending.Scene, mode);
            pending.Operation.Complete();
            return new Scene(pending.Scene.handle);
        }

        private static void Load(SceneData data, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in _loaded.ToList())
                {
                    UnloadData(loaded);
                }
            }
            _loaded.Add(data);
            var scene = new Scene(data.handle);
            if (mode == LoadSceneMode.Single || _active == null || !_active.isLoaded)
            {
                SceneData old = _active;
                _active = data;
                Time._levelLoadTime = Time._time;
                Raise(() => activeSceneChanged?.Invoke(old != null ? new Scene(old.handle) : default, scene));
            }
            SceneData previousBuilding = _building;
            _building = data;
            Engine.Suspend();
            try
            {
                _registered[data.buildIndex].Value?.Invoke(scene);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _building = previousBuilding;
                Engine.Resume();
            }
            // As in Unity, the scene reads as loaded only once its objects have woken, right before sceneLoaded.
            data.isLoaded = true;
            Raise(() => sceneLoaded?.Invoke(scene, mode));
        }

        private static void UnloadData(SceneData data)
        {
            foreach (GameObject root in data.roots.ToList())
            {
                Engine.DestroyNow(root);
            }
            data.roots.Clear();
            data.isLoaded = false;
            data.valid = false;
            _loaded.Remove(data);
            Raise(() => sceneUnloaded?.Invoke(new Scene(data.handle)));
        }

        private static void Unload(SceneData data)
        {
            if (!_loaded.Contains(data))
            {
                return;
            }
            UnloadData(data);
            if (_active == data && _loaded.Count > 0)
            {
                _active = _loaded[0];
                Raise(() => activeSceneChanged?.Invoke(new Scene(data.handle), new Scene(_active.handle)));
            }
        }

        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- Unity's API

        public static int sceneCount => _loaded.Count;

        public static int sceneCountInBuildSettings => _registered.Count;

        public static Scene GetActiveScene() => new Scene(_active.handle);

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded || data == _dontDestroyOnLoad)
            {
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            }
            if (data != _active)
            {
                SceneData old = _active;
                _active = data;
                Raise(() => activeSceneChanged?.Invoke(new Scene(old.handle), scene));
            }
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= _loaded.Count)
            {
                throw new ArgumentException("Index out of range");
            }
            return new Scene(_loaded[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            SceneData data = _loaded.FirstOrDefault(s => s.name == name || s.path == name);
            return data != null ? new Scene(data.handle) : default;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            SceneData data = _loaded.FirstOrDefault(s => s.buildIndex == buildIndex);
            return data != null ? new Scene(data.handle) : default;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(IndexOf(sceneName), sceneName, mode);

        /// <summary>
        /// Only the load mode is read; localPhysicsMode is dropped here, so no local physics scene
        /// is made, unlike Unity.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            Pending pending = Request(IndexOf(sceneName), sceneName, parameters.loadSceneMode);
            return pending != null ? new Scene(pending.Scene.handle) : default;
        }

        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, sceneBuildIndex.ToString(), mode);

        /// <summary>
        /// As with the name overload, localPhysicsMode is ignored and the scene shares the default
        /// physics scene.
        /// </summary>
        public static Scene LoadScene(int sceneBuildIndex, LoadSceneParameters parameters)
        {
            Pending pending = Request(sceneBuildIndex, sceneBuildIndex.ToString(), parameters.loadSceneMode);
            return pending != null ? new Scene(pending.Scene.handle) : default;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(IndexOf(sceneName), sceneName, mode)?.Operation;

        /// <summary>
        /// The parameters' localPhysicsMode is discarded in this stub, unlike Unity, which gives
        /// the loaded scene its own physics scene when asked.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, sceneBuildIndex.ToString(), mode)?.Operation;

        /// <summary>
        /// localPhysicsMode is ignored here as well; only loadSceneMode reaches the request.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) => LoadSceneAsync(sceneBuildIndex, parameters.loadSceneMode);

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);

        /// <summary>
        /// The options argument is ignored in this stub; in Unity, UnloadAllEmbeddedSceneObjects
        /// also unloads the scene's embedded objects.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded || !_loaded.Contains(data))
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            if (_loaded.Count == 1)
            {
                Debug.LogError("Unloading the last loaded scene " + data.path + "(" + data.name + "), is not supported. Please use SceneManager.LoadScene() to switch to another scene.");
                return null;
            }
            var pending = new Pending { Scene = data, Load = false, Operation = new AsyncOperation(), Frame = Time.frameCount };
            _pending.Add(pending);
            return pending.Operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName), UnloadSceneOptions.None);

        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName), options);

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex), UnloadSceneOptions.None);

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex), options);

        public static Scene CreateScene(string sceneName) => CreateScene(sceneName, new CreateSceneParameters(LocalPhysicsMode.None));

        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            if (_loaded.Any(s => s.name == sceneName))
            {
                throw new ArgumentException("A scene with the name '" + sceneName + "' is already loaded.");
            }
            SceneData data = NewScene(sceneName, "", -1, true);
            // Only an exact Physics3D value is recorded, so Physics2D, or both flags together,
            // leaves localPhysics false; Unity creates a local physics scene for each flag set.
            data.localPhysics = parameters.localPhysicsMode == LocalPhysicsMode.Physics3D;
            _loaded.Add(data);
            return new Scene(data.handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded)
            {
                throw new ArgumentException("Scene is invalid or not loaded.");
            }
            MoveToScene(go, data);
        }
    }
}
