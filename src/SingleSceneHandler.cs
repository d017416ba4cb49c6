/*
 * Loads one world scene at a time behind a persistent loading scene and keeps the current-world
 * and scene-name bindings in step. StartLoadSceneAsync claims currentlyLoadingScene as a lock and
 * waits until the loading scene is cached. It then loads the target and holds it until
 * SceneTransitionDemanded is set, before unloading the old scene and activating the new one.
 * Unity's sceneLoaded callback routes the arrival to SetLoadedWorld, which waits for the unload,
 * updates bindings and rewards, releases the lock, raises SceneSwapComplete and saves the profile.
 */
using TelroDex;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class SingleSceneHandler : SingletonInitializationBehaviour<SingleSceneHandler>
{
    /// <summary>
    /// Every assignment also writes the scene's name into the scene-name binding. Resetting it to a
    /// default Scene during a swap therefore pushes that Scene's name until the following line
    /// overwrites it with the target name.
    /// </summary>
    private Scene CurrentlyActiveScene
    {
        get => _currentlyActiveScene;
        set
        {
            _currentlyActiveScene = value;
            currentWorldSceneNameBinding.SetImmediate(value.name);
        }
    }

    public bool SceneTransitionDemanded { get; private set; }
    /// <summary>
    /// False during a swap between unloading and activation, because the active scene is then a
    /// default, invalid Scene.
    /// </summary>
    public bool HubSceneActive => 
        CurrentlyActiveScene.IsValid() && 
            currentWorldBinding.IsBound && 
            currentWorldBinding.Data == hubWorld;

    /// <summary>
    /// Holds scene names to skip when searching for a fallback level. StartLoadLastPlayedLevel
    /// appends names that map to no world, and because the list is static it keeps them for every
    /// instance and later call.
    /// </summary>
    private static List<string> ignoredScenes = new List<string>()
    {
        "1GameLoadingScene",
        "2GameStartupScene",
        "PhyiscsScene"
    };

    /// <summary>
    /// Builds a reward key per scene by replacing {0} with the scene name, so Forest gives
    /// SceneLoadedOnce_Forest. SceneOnceLoaded and SetLoadedWorld must build it the same way.
    /// </summary>
    private const string SceneOnceLoadedRewardTemplate = "SceneLoadedOnce_{0}";

    [Injected]
    private RootBinding<World> currentWorldBinding = null;
    [SerializeField]
    private string currentWorldBindingName = null;

    [Injected]
    private RootBinding<string> currentWorldSceneNameBinding = null;
    [SerializeField]
    private string currentWorldSceneNameBindingName = null;

    [Injected]
    private IBinding<World> selectedWorldBinding = null;
    [SerializeField]
    private string selectedWorldBindingName = null;

    [SerializeField]
    private World hubWorld = null;
    [SerializeField]
    private SceneReference gameStartupScene = null;
    [SerializeField]
    private SceneReference loadingScene = null;

    [SerializeField]
    private bool autoLoadLastWorld = false;
    [SerializeField]
    private ThreadPriority asyncThreadPriority;

    [Injected]
    private WorldProfile worldProfile;
    [Injected]
    private RewardProfile rewardProfile;

    private Scene _currentlyActiveScene;
    private Scene loadingSceneInstance;

    private string previouslyLoadedScene;
    /// <summary>
    /// Non-empty while a load is in progress, which makes load requests return early.
    /// SetLoadedWorld or a load failure clears it.
    /// </summary>
    private string currentlyLoadingScene;
    private double currentlyLoadingSceneLoadStartTime;
    /// <summary>
    /// Started just before the new scene is activated. SetLoadedWorld waits for it to finish before
    /// making the new scene active.
    /// </summary>
    private CSSceneManager.UnloadSceneContainer unloadSceneOperation;

    public World CurrentWorld => currentWorldBinding.Data;

    /// <summary>
    /// The arguments are success, whether the world changed, and the scene that was active when the
    /// load began.
    /// </summary>
    public event Action<bool, bool, string> SceneSwapComplete;

    public string ActiveSceneName => currentWorldSceneNameBinding.Data;
    public string SceneEnterContext { get; private set; }

    public bool SwappingScene { get; private set; } = false;

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out worldProfile),
            GetService(out rewardProfile),
            GetService(out currentWorldBinding, currentWorldBindingName),
            GetService(out selectedWorldBinding, selectedWorldBindingName),
            GetService(out currentWorldSceneNameBinding, currentWorldSceneNameBindingName));

        // CacheLoadingScene is async void, so AwakeEx returns before the loading scene is in.
        // Loads wait for it in StartLoadSceneAsync.
        CurrentlyActiveScene = SceneManager.GetActiveScene();
        CacheLoadingScene();
    }

    protected override void OnEnableEx()
    {
        SwappingScene = true;
        base.OnEnableEx();
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SwappingScene = false;

        // The startup scene may already have loaded before the handler subscribed, so its load is
        // replayed by hand.
        if (CurrentlyActiveScene.name == gameStartupScene.SceneName)
        {
            if (CurrentlyActiveScene.isLoaded)
            {
                SceneManager_sceneLoaded(CurrentlyActiveScene, LoadSceneMode.Single);
            }
        }
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

    public bool SceneOnceLoaded(string sceneName)
    {
        return rewardProfile.HasReward(SceneOnceLoadedRewardTemplate.Replace("{0}", sceneName));
    }

    private async void CacheLoadingScene()
    {
        if (!loadingSceneInstance.IsValid())
        {
            using (NintendoSwitchCPUBoostHandle.AcquireBoostHandle())
            {
                await CSSceneManager.LoadSceneAsync(loadingScene.SceneName, true, true, false, true);
            }
        }
    }

    /// <summary>
    /// Scenes arriving from Unity are routed three ways. The startup scene, with auto-loading on,
    /// starts the last played level. The loading scene is cached and hidden. Any other scene,
    /// including the startup scene when auto-loading is off, is finalized as a world scene.
    /// </summary>
    private void SceneManager_sceneLoaded(Scene newScene, LoadSceneMode loadSceneMode)
    {
        using (NintendoSwitchCPUBoostHandle.AcquireBoostHandle())
        {
            if (!newScene.IsValid())
            {
                return;
            }
            if (newScene.name == gameStartupScene.SceneName && autoLoadLastWorld)
            {
                CSDebug.Log($"Scene  {newScene.name.Quoted()} fully loaded after {SystemTime.timeSinceLaunch} sec");
                StartLoadLastPlayedLevel();
                return;
            }
            else if (newScene.name == loadingScene.SceneName)
            {
                loadingSceneInstance = newScene;
                loadingSceneInstance.SetActive(false);
                return;
            }

            SetLoadedWorld(newScene);
        }
    }

    /// <summary>
    /// Tries in order the last played world's saved scene, the hub's saved scene, the hub's first
    /// scene, and then the first available scene not in ignoredScenes that maps to a world. Runs
    /// only from the startup scene.
    /// </summary>
    public void StartLoadLastPlayedLevel()
    {
        if (CurrentlyActiveScene.name != gameStartupScene.SceneName)
        {
            return;
        }
        World world = worldProfile.GetWorldByName(worldProfile.SerializedWorlds.lastWorld);

        ProtoBufModel.SerializedWorld serializedWorld = null;
        if (world != null)
        {
            worldProfile.GetSerializedWorld(world, out serializedWorld);
        }

        if (world == null || !SceneUtils.DoesSceneExist(serializedWorld.sceneName))
        {
            worldProfile.GetSerializedWorld(hubWorld, out serializedWorld);

            string sceneToLoad = serializedWorld.sceneName;

            if(SceneUtils.DoesSceneExist(sceneToLoad))
            {
                world = hubWorld;
            }
            else
            {
                // Retried only when the hub's saved scene was not already its first scene.
                if(sceneToLoad != hubWorld.Scenes[0].SceneName)
                {
                    sceneToLoad = hubWorld.Scenes[0].SceneName;
                    if (SceneUtils.DoesSceneExist(sceneToLoad))
                    {
                        world = hubWorld;
                    }
                }

                if (world == null)
                {
                    CSDebug.LogWarning("Could not find any scene related to HubWorld! Will try to load first available LevelScene.");
                    // Ends when a scene maps to a world or no candidate remains. Each scene
                    // without a world is ignored afterwards, so the search moves on.
                    while (world == null && (sceneToLoad = SceneUtils.GetFirstAvailableScene(ignoredScenes)) != null)
                    {
                        if ((world = worldProfile.GetWorldBySceneName(sceneToLoad)) == null)
                        {
                            ignoredScenes.Add(sceneToLoad);
                        }
                    }
                }
            }

            if(!string.IsNullOrWhiteSpace(sceneToLoad))
            {
                worldProfile.SetSerializedWorldCurrentScene(sceneToLoad);
            }
        }

        // With no world found, nothing loads and the startup scene stays active.
        if (world != null)
        {
            StartLoadWorldAsync(world, true);
        }
    }

    private async void SetLoadedWorld(Scene newScene)
    {
        try
        {
            using (NintendoSwitchCPUBoostHandle.AcquireBoostHandle())
            {
                // The new scene can arrive before the previous scene has finished unloading, so
                // activation waits for it frame by frame.
                if (unloadSceneOperation.IsValid() && !unloadSceneOperation.IsCompleted())
                {
                    while (unloadSceneOperation.IsValid() && !unloadSceneOperation.IsCompleted())
                    {
                        await Task.Yield();
                    }
                }

                SceneManager.SetActiveScene(newScene);
                World oldWorld = CurrentWorld;

                World world = worldProfile.GetWorldByScene(newScene);

                // Scenes that belong to no world clear the loading state and return early.
                if (world == null)
                {
                    currentlyLoadingScene = null;
                    SceneTransitionDemanded = false;
                    return;
                }

                currentWorldBinding.SetImmediate(world);

                // Only scenes listed in the world, matched by path, are recorded as loaded once.
                if (world.Scenes.Any(x => x.ScenePath == newScene.path))
                {
                    rewardProfile.Reward(SceneOnceLoadedRewardTemplate.Replace("{0}", newScene.name));
                }

                CurrentlyActiveScene = newScene;

                currentlyLoadingScene = null;

                SceneTransitionDemanded = false;
                SetChanged();

                // Listeners run with the lock already released, so they may start another load.
                // The world-changed flag compares the world before and after this scene.
                SceneSwapComplete?.Invoke(true, CurrentWorld != oldWorld, previouslyLoadedScene);
                previouslyLoadedScene = null;

                // These yields move the saving and the hiding of the loading scene to later
                // frames, after listeners have run.
                await Task.Yield();
                worldProfile.SerializedWorlds.lastWorld = world.WorldName;

                if (loadingSceneInstance.IsValid())
                {
                    loadingSceneInstance.SetActive(false);
                }

                await Task.Yield();

                ProfilesHandler.instance.SaveProfile();

                CSDebug.Log($"Scene {newScene.name.Quoted()} loaded in {((SystemTime.timeSinceLaunch - currentlyLoadingSceneLoadStartTime) * 1000.0).ToString("0.00", CultureInfo.InvariantCulture)} ms.");
            }
        }
        finally
        {
            // Resets the background loading priority that TransitionIntoLoadedSceneASAP raises,
            // even after the early return for a scene with no world or after an exception.
            Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
        }
    }
    public void SetDesiredSceneNameForCurrentWorldToLoad(string desiredSceneName)
    {
        worldProfile.SetSerializedWorldCurrentScene(desiredSceneName);
    }
    /// <summary>
    /// Loads the selected world unless a load is running, nothing is selected, or the selection is
    /// already the current world.
    /// </summary>
    public void StartLoadWorldAsync()
    {
        if (!string.IsNullOrWhiteSpace(currentlyLoadingScene))
        {
            return;
        }
        var world = selectedWorldBinding.Data;
        if (world == null)
        {
            return;
        }
        if(world == currentWorldBinding.Data)
        {
            return;
        }

        StartLoadWorldAsync(world);
    }
    /// <summary>
    /// Only compares against the current world; the loading lock is checked later, in
    /// StartLoadSceneAsync.
    /// </summary>
    public void StartLoadHubAsync()
    {
        if (hubWorld == currentWorldBinding.Data)
        {
            return;
        }

        StartLoadWorldAsync(hubWorld);
    }

    private void StartLoadWorldAsync(World world, bool autoTransition = false)
    {
        worldProfile.GetSerializedWorld(world, out ProtoBufModel.SerializedWorld serializedWorld);

        // The target is the world's saved scene name; a blank name ends the request.
        if (string.IsNullOrWhiteSpace(serializedWorld.sceneName))
        {
            return;
        }

        StartLoadSceneAsync(serializedWorld.sceneName, null, autoTransition);
    }
    public async void StartLoadSceneAsync(string sceneName, string sceneEnterContext, bool autoTransition = false)
    {
        if (!string.IsNullOrWhiteSpace(currentlyLoadingScene))
        {
            return;
        }
        SceneEnterContext = sceneEnterContext;
        // With autoTransition true, the transition wait below passes at once; otherwise it lasts
        // until TransitionIntoLoadedSceneASAP is called.
        SceneTransitionDemanded = autoTransition;
        currentlyLoadingScene = sceneName;
        currentlyLoadingSceneLoadStartTime = SystemTime.timeSinceLaunch;
        // Captured now because CurrentlyActiveScene is reset before the new scene arrives.
        previouslyLoadedScene = CurrentlyActiveScene.name;
        try
        {
            while (!loadingSceneInstance.IsValid())
            {
                await Task.Yield();
            }
            Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;

            var loadSceneOperation = await CSSceneManager.LoadSceneAsync(sceneName, true, false, false, true);

            // The loaded scene is not activated until this flag is set, so the current scene or
            // the loading scene stays in view.
            while (!SceneTransitionDemanded)
            {
                await Task.Yield();
            }

            using (NintendoSwitchCPUBoostHandle.AcquireBoostHandle())
            {
                //start unloading
                unloadSceneOperation = CSSceneManager.StartUnloadScene(CurrentlyActiveScene, false);

                // Cleared before activation so that HubSceneActive sees no valid scene during the
                // swap.
                CurrentlyActiveScene = new Scene();
                currentWorldSceneNameBinding.SetImmediate(sceneName);

                await Task.Yield();

                //activate new scene
                loadSceneOperation.Activate(null);

                //wait until scene unloading is complete
                while (!unloadSceneOperation.IsCompleted())
                {
                    await Task.Yield();
                }
            }
        }
        catch (Exception ex)
        {
            // On failure the lock is released and listeners get success false with an empty scene
            // name.
            CSDebug.LogError(ex.ToString());
            currentlyLoadingScene = null;

            SceneSwapComplete?.Invoke(false, false, "");
        }
    }
    /// <summary>
    /// Raises the background loading priority, shows the loading scene, hides the current one and
    /// sets SceneTransitionDemanded, which releases the wait in StartLoadSceneAsync. Logs an error
    /// and changes nothing when no load is running.
    /// </summary>
    public void TransitionIntoLoadedSceneASAP()
    {
        using (NintendoSwitchCPUBoostHandle.AcquireBoostHandle())
        {
            if (string.IsNullOrWhiteSpace(currentlyLoadingScene))
            {
                CSDebug.LogError("No Scene currently loading!", this);
                return;
            }
            Application.backgroundLoadingPriority = asyncThreadPriority;

            loadingSceneInstance.SetActive(true);

            if (CurrentlyActiveScene.IsValid())
            {
                CurrentlyActiveScene.SetActive(false);
            }

            SceneTransitionDemanded = true;

            SetChanged();
        }
    }
}
