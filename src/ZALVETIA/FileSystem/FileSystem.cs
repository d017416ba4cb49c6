/*
 * Routes file and directory operations to a serialized backend implementation and turns the
 * backend's Response objects into results. Each operation comes in three forms. A callback form
 * awaits the Task form. A Task form first awaits InitializeAsync, so the backend is brought up on
 * first use. A Sync form needs the system to be running already and spins on the Response until
 * its Result leaves IN_PROGRESS. Initialization moves State from notInitialized through preparing
 * to running, or back, and concurrent callers wait on that state; the static Locked flag also
 * holds back Task callers while set.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Threading;
using UnityEngine;
using ZALVETIA.Essentials;
using System.Threading.Tasks;
using ZALVETIA.UserHandling;
using Object = UnityEngine.Object;

namespace ZALVETIA.FileSystem
{
    public class FileSystem : SingletonSystem<FileSystem>
    {
        #region EditorField
        /// <summary>
        /// Backend that every operation is forwarded to; if it is unassigned, initialization marks
        /// the system failed and it stays failed.
        /// </summary>
        [SerializeField]
        private FileSystemImplementationBase implementation;
        /// <summary>
        /// When set, both write paths create the target's parent directory before writing, as if
        /// ensureDirectoryExists had been passed.
        /// </summary>
        [SerializeField]
        private bool alwaysEnsureDirectoriesExists;
        #endregion EditorField
        #region Properties
        
        /// <summary>
        /// While true, Task-based operations on an already running system wait inside
        /// InitializeAsync before they reach the backend.
        /// </summary>
        public static bool Locked { get; internal set; }

        /// <summary>
        /// Yields repeatedly until Locked is false, then sets it; the caller holds the lock until
        /// it sets Locked back to false.
        /// </summary>
        internal static async Task AwaitLock()
        {
            while (Locked)
            {
                await Task.Yield();
            }
            Locked = true;
        }

        public FileSystemImplementationBase Implementation => implementation;

        #endregion Properties

        #region Methods
        /// <summary>
        /// Starts InitializeAsync without returning a task, so the outcome shows only through State
        /// and the log; the recompile flag is not used here.
        /// </summary>
        protected override async void Initialize(bool recompile)
        {
            await InitializeAsync();
        }
        /// <summary>
        /// Brings the system to running once and lets every caller wait for the outcome; callers
        /// then check State themselves. Example: two reads start together, the first moves
        /// notInitialized to preparing and awaits the backend, the second lands in the preparing
        /// case and yields until State changes.
        /// </summary>
        private async Task InitializeAsync()
        {
            switch (State)
            {
                // A missing implementation is terminal: every later call returns here and its
                // caller reports FAILED.
                case SystemState.failed:
                    return;
                case SystemState.running:
                    // An operation held back by Locked continues only after the lock is released.
                    while (Locked)
                    {
                        await Task.Yield();
                    }
                    return;
                case SystemState.notInitialized:
                    // Set before any await so that concurrent callers take the preparing branch
                    // instead of starting a second initialization.
                    State = SystemState.preparing;
                    
                    // The user context is brought up first and awaited because the backend may
                    // depend on it; it is looked for in the scene, as it may not have woken yet.
                    if (SingletonInitializationBehaviour<UserContext>.DoesSingletonInstanceExist(searchInHierarchy: true))
                    {
                        UserContext.instance.Initialize();
                        while (UserContext.instance.State == SystemState.preparing)
                        {
                            await Task.Yield();
                        }
                    }
                    
                    if (Implementation == null)
                    {
                        Debug.LogError("[FileSystem] No FileSystemImplementation selected!");
                        State = SystemState.failed;
                        return;
                    }
                    if (DebugLog)
                        Debug.Log("[FileSystem] Initializing FileSystemImplementation " + Implementation.Quoted() + " started.");
                    // The backend completes this response; awaiting it suspends until the backend
                    // reports a result.
                    Response response = new Response();
                    Implementation.Initialize(response);
                    await response;
                    if (response.Result == CallResult.SUCCEEDED)
                    {
                        State = SystemState.running;
                        if (DebugLog)
                            Debug.Log("[FileSystem] Initialized FileSystemImplementation " + Implementation.Quoted() + " successfully.");
                        return;
                    }
                    Debug.LogError("[FileSystem] Error Initializing FileSystemImplementation " + Implementation.Quoted() + ".");
                    // Unlike a missing implementation, a backend error leaves the system
                    // retryable: the next Task operation starts initialization again.
                    State = SystemState.notInitialized;
                    return;
                case SystemState.preparing:
                    while (State == SystemState.preparing)
                    {
                        await Task.Yield();
                    }
                    return;
            }
            // Reached only for states without a case, such as deinitializing; the caller then sees
            // a State other than running and returns FAILED.
            Debug.LogError($"[FileSystem] Tried to acces FileSystem while in State {State}.");
        }

        /// <summary>
        /// While deinitializing, Task operations fall through InitializeAsync and fail, and Sync
        /// operations fail on their running check.
        /// </summary>
        public override async void DeInitialize()
        {
            State = SystemState.deinitializing;
            // The implementation step is skipped when no implementation is assigned.
            if (Implementation != null)
            {
                Response response = new Response();
                Implementation.DeInitialize(response);
                await response;
            }
            // Returning to notInitialized means the next Task operation initializes the backend
            // again.
            State = SystemState.notInitialized;
        }
        /// <summary>
        /// Callback form: the callback, if given, receives the same Response_Data that the Task
        /// form returns, failures included.
        /// </summary>
        public static async void ReadAllBytes(string filePath, Action<Response_Data> callback)
        {
            Response_Data response = await ReadAllBytes(filePath);
            callback?.Invoke(response);
        }

        /// <summary>
        /// Initializes on first use, then forwards to the backend; when the system cannot reach
        /// running, the result is FAILED with no Data.
        /// </summary>
        public static async Task<Response_Data> ReadAllBytes(string filePath)
        {
            await instance.InitializeAsync();
            if (instance.State != SystemState.running)
            {
                return new Response_Data()
                {
                    Result = CallResult.FAILED
                };
            }
            Response_Data response = new Response_Data();
            instance.Implementation.ReadAllBytes(filePath, response);
            await response;
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in ReadAllBytes. Result: {response.Result} filePath: {filePath}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] ReadAllBytes done. Result: {response.Result} filePath: {filePath}");
            }

            return response;
        }

        /// <summary>
        /// Does not initialize: it fails at once unless an earlier Task call or Initialize has
        /// already brought the system to running. It then blocks the calling thread, giving up its
        /// time slice each turn, until the backend moves the result off IN_PROGRESS.
        /// </summary>
        public static CallResult ReadAllBytesSync(string filePath, out byte[] bytes)
        {
            if (instance.State != SystemState.running)
            {
                Debug.LogError("[FileSystem] Filesystem not initialized");
                bytes = null;
                return CallResult.FAILED;
            }
            Response_Data response = new Response_Data();
            instance.Implementation.ReadAllBytes(filePath, response);
            while (response.Result == CallResult.IN_PROGRESS)
            {
                Thread.Sleep(0);
            }
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in ReadAllBytesSync. Result: {response.Result} filePath: {filePath}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] ReadAllBytesSync done. Result: {response.Result} filePath: {filePath}");
            }
            // Data is handed out whatever the result, so callers must check the returned
            // CallResult before using bytes.
            bytes = response.Data;
            return response.Result;

        }

        public static async void WriteAllBytes(string filePath, byte[] bytes, Action<CallResult> callback, bool ensureDirectoryExists = false)
        {
            CallResult response = await WriteAllBytes(filePath, bytes, ensureDirectoryExists);
            callback?.Invoke(response);
        }
        /// <summary>
        /// Optionally creates the parent directory first; for example, "saves/slot1.dat" creates
        /// "saves". If that step fails, it returns FAILED without writing.
        /// </summary>
        public static async Task<CallResult> WriteAllBytes(string filePath, byte[] bytes, bool ensureDirectoryExists = false)
        {
            await instance.InitializeAsync();
            if (instance.State != SystemState.running)
            {
                return CallResult.FAILED;
            }
            Response response = new Response();
            if (ensureDirectoryExists || instance.alwaysEnsureDirectoriesExists)
            {
                instance.Implementation.DirectoryCreate(Path.GetDirectoryName(filePath), response);
                await response;
                if (response.Result == CallResult.FAILED)
                {
                    Debug.LogError($"[FileSystem] Error in WriteAllBytes -> DirectoryCreate. Result: {response.Result} filePath: {filePath}");
                    return response.Result;
                }
                // The same Response is reused for the write; resetting it to IN_PROGRESS keeps the
                // await below from finishing on the directory step's result.
                response.Result = CallResult.IN_PROGRESS;
            }
            instance.Implementation.WriteAllBytes(filePath, bytes, response);
            await response;
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in WriteAllBytes. Result: {response.Result} filePath: {filePath}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] WriteAllBytes done. Result: {response.Result} filePath: {filePath}");
            }

            return response.Result;
        }

        /// <summary>
        /// Follows the same sequence as the Task form, but needs a running system and blocks on
        /// each step.
        /// </summary>
        public static CallResult WriteAllBytesSync(string filePath, byte[] bytes, bool ensureDirectoryExists = false)
        {
            if (instance.State != SystemState.running)
            {
                Debug.LogError("[FileSystem] Filesystem not initialized");
                return CallResult.FAILED;
            }
            Response response = new Response();
            if (ensureDirectoryExists || instance.alwaysEnsureDirectoriesExists)
            {
                instance.Implementation.DirectoryCreate(Path.GetDirectoryName(filePath), response);
                while (response.Result == CallResult.IN_PROGRESS)
                {
                    Thread.Sleep(0);
                }
                if (response.Result == CallResult.FAILED)
                {
                    Debug.LogError($"[FileSystem] Error in WriteAllBytesSync -> DirectoryCreate. Result: {response.Result} filePath: {filePath}");
                    return CallResult.FAILED;
                }
                // Without this reset, the wait loop below would exit at once with the directory
                // step's result.
                response.Result = CallResult.IN_PROGRESS;
            }
            instance.Implementation.WriteAllBytes(filePath, bytes, response);
            while (response.Result == CallResult.IN_PROGRESS)
            {
                Thread.Sleep(0);
            }
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in WriteAllBytesSync. Result: {response.Result} filePath: {filePath}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] WriteAllBytesSync done. Result: {response.Result} filePath: {filePath}");
            }
            return response.Result;
        }

        public static async void Exists(string path, Action<CallResult> callback)
        {
            CallResult response = await Exists(path);
            callback?.Invoke(response);
        }

        /// <summary>
        /// A FAILED result from the backend is logged only under DebugLog, not as an error. The
        /// same value is returned when the system is not running, so callers cannot tell the two
        /// apart.
        /// </summary>
        public static async Task<CallResult> Exists(string path)
        {
            await instance.InitializeAsync();
            if (instance.State != SystemState.running)
            {
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.FileExists(path, response);
            await response;
            if (DebugLog)
            {
                Debug.Log($"[FileSystem] Exists done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        /// <summary>
        /// Blocking counterpart of Exists; it needs a running system and never initializes.
        /// </summary>
        public static CallResult ExistsSync(string path)
        {
            if (instance.State != SystemState.running)
            {
                Debug.LogError("[FileSystem] Filesystem not initialized");
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.FileExists(path, response);
            while (response.Result == CallResult.IN_PROGRESS)
            {
                Thread.Sleep(0);
            }
            if (DebugLog)
            {
                Debug.Log($"[FileSystem] ExistsSync done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        public static async void DeleteFile(string path, Action<CallResult> callback)
        {
            CallResult response = await DeleteFile(path);
            callback?.Invoke(response);
        }

        public static async Task<CallResult> DeleteFile(string path)
        {
            await instance.InitializeAsync();
            if (instance.State != SystemState.running)
            {
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DeleteFile(path, response);
            await response;
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in DeleteFile. Result: {response.Result} filePath: {path}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] DeleteFile done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        public static CallResult DeleteFileSync(string path)
        {
            if (instance.State != SystemState.running)
            {
                Debug.LogError("[FileSystem] Filesystem not initialized");
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DeleteFile(path, response);
            while (response.Result == CallResult.IN_PROGRESS)
            {
                Thread.Sleep(0);
            }
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in DeleteFileSync. Result: {response.Result} filePath: {path}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] DeleteFileSync done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        public static async void DirectoryCreate(string path, Action<CallResult> callback)
        {
            CallResult response = await DirectoryCreate(path);
            callback?.Invoke(response);
        }

        public static async Task<CallResult> DirectoryCreate(string path)
        {
            await instance.InitializeAsync();
            if (instance.State != SystemState.running)
            {
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DirectoryCreate(path, response);
            await response;
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in DirectoryCreate. Result: {response.Result} filePath: {path}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] DirectoryCreate done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        public static CallResult DirectoryCreateSync(string path)
        {
            if (instance.State != SystemState.running)
            {
                Debug.LogError("[FileSystem] Filesystem not initialized");
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DirectoryCreate(path, response);
            while (response.Result == CallResult.IN_PROGRESS)
            {
                Thread.Sleep(0);
            }
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in DirectoryCreateSync. Result: {response.Result} filePath: {path}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] DirectoryCreateSync done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        public static async void DirectoryExists(string path, Action<CallResult> callback)
        {
            CallResult response = await DirectoryExists(path);
            callback?.Invoke(response);
        }

        /// <summary>
        /// As with Exists, a FAILED result is not logged as an error and also stands for a system
        /// that is not running.
        /// </summary>
        public static async Task<CallResult> DirectoryExists(string path)
        {
            await instance.InitializeAsync();
            if (instance.State != SystemState.running)
            {
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DirectoryExists(path, response);
            await response;
            if (DebugLog)
            {
                Debug.Log($"[FileSystem] DirectoryExists done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        public static CallResult DirectoryExistsSync(string path)
        {
            if (instance.State != SystemState.running)
            {
                Debug.LogError("[FileSystem] Filesystem not initialized");
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DirectoryExists(path, response);
            while (response.Result == CallResult.IN_PROGRESS)
            {
                Thread.Sleep(0);
            }
            if (DebugLog)
            {
                Debug.Log($"[FileSystem] DirectoryExistsSync done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        public static async void DirectoryDelete(string path, Action<CallResult> callback)
        {
            CallResult response = await DirectoryDelete(path);
            callback?.Invoke(response);
        }

        public static async Task<CallResult> DirectoryDelete(string path)
        {
            await instance.InitializeAsync();
            if (instance.State != SystemState.running)
            {
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DirectoryDelete(path, response);
            await response;
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in DirectoryDelete. Result: {response.Result} filePath: {path}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] DirectoryDelete done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }

        /// <summary>
        /// Last of the blocking variants; like the others, it fails instead of initializing when
        /// the system is not running.
        /// </summary>
        public static CallResult DirectoryDeleteSync(string path)
        {
            if (instance.State != SystemState.running)
            {
                Debug.LogError("[FileSystem] Filesystem not initialized");
                return CallResult.FAILED;
            }
            Response response = new Response();
            instance.Implementation.DirectoryDelete(path, response);
            while (response.Result == CallResult.IN_PROGRESS)
            {
                Thread.Sleep(0);
            }
            if (response.Result == CallResult.FAILED)
            {
                Debug.LogError($"[FileSystem] Error in DirectoryDeleteSync. Result: {response.Result} filePath: {path}");
            }
            else if (DebugLog)
            {
                Debug.Log($"[FileSystem] DirectoryDeleteSync done. Result: {response.Result} filePath: {path}");
            }
            return response.Result;
        }
        #endregion Methods
    }
}
