using System;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene loads and unloads through Unity's SceneManager as awaitable tasks. A load started without
/// activation stops once the scene is ready and waits for SceneLoadOperation.Activate.
/// </summary>
public static class CSSceneManager
{
    /// <summary>
    /// Raised right before a scene starts unloading.
    /// </summary>
    public static event Action<Scene> OnBeforeUnloadScene;

    public class SceneLoadOperation
    {
        private readonly AsyncOperation operation;

        public SceneLoadOperation(AsyncOperation operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Lets a load that waits for activation finish; onActivated runs once the scene is loaded.
        /// </summary>
        public void Activate(Action onActivated)
        {
            if (onActivated != null)
            {
                operation.completed += _ => onActivated();
            }
            operation.allowSceneActivation = true;
        }
    }

    public struct UnloadSceneContainer
    {
        private readonly AsyncOperation operation;

        public UnloadSceneContainer(AsyncOperation operation)
        {
            this.operation = operation;
        }

        public bool IsValid()
        {
            return operation != null;
        }

        public bool IsCompleted()
        {
            return operation == null || operation.isDone;
        }
    }

    /// <summary>
    /// Completes once the scene is loaded, or, without activateOnLoad, once it is ready to be
    /// activated. setActive makes the scene the active one as soon as it is loaded.
    /// </summary>
    public static async Task<SceneLoadOperation> LoadSceneAsync(string sceneName, bool additive, bool activateOnLoad, bool setActive, bool logLoadTime = false)
    {
        double startTime = SystemTime.timeSinceLaunch;
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
        if (operation == null)
        {
            throw new InvalidOperationException($"Scene {sceneName} can not be loaded");
        }
        operation.allowSceneActivation = activateOnLoad;
        operation.completed += _ =>
        {
            if (setActive)
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            }
            if (logLoadTime)
            {
                CSDebug.Log($"Scene {sceneName} loaded after {SystemTime.timeSinceLaunch - startTime:0.00} sec");
            }
        };

        // Unity holds a load without activation at 90 % progress.
        while (!operation.isDone && (activateOnLoad || operation.progress < 0.9f))
        {
            await Task.Yield();
        }
        return new SceneLoadOperation(operation);
    }

    public static UnloadSceneContainer StartUnloadScene(Scene scene, bool unloadUnusedAssets)
    {
        if (!scene.IsValid() || !scene.isLoaded)
        {
            return new UnloadSceneContainer();
        }
        OnBeforeUnloadScene?.Invoke(scene);
        AsyncOperation operation = SceneManager.UnloadSceneAsync(scene);
        if (operation != null && unloadUnusedAssets)
        {
            operation.completed += _ => Resources.UnloadUnusedAssets();
        }
        return new UnloadSceneContainer(operation);
    }
}
