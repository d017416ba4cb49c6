// Stands in for Unity's UnityEngine.Application (a Linux desktop player): data paths under the folder
// the host sets, platform, product data, quit with wantsToQuit/quitting, and the log events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
        Lumin = 33,
        Stadia = 34,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38,
        EmbeddedLinuxArm64 = 39,
        EmbeddedLinuxArm32 = 40,
        EmbeddedLinuxX64 = 41,
        EmbeddedLinuxX86 = 42,
        LinuxServer = 43,
        WindowsServer = 44,
        OSXServer = 45
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi,
        Unknown,
        Hungarian = Hugarian
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event Action unloading;
        public static event Action<bool> focusChanged;
        public static event LowMemoryCallback lowMemory;

        /// <summary>
        /// Until SetDataFolder runs, every data path lies under the system temp folder rather than
        /// Unity's per-company, per-product locations.
        /// </summary>
        private static string _dataRoot = Path.Combine(Path.GetTempPath(), "UnityStandIn");
        private static bool _quitRequested;
        private static bool _quitDone;

        internal static string _companyName = "ZALVETIA";
        internal static string _productName = "TelroDex";
        internal static string _version = "1.0";
        internal static SystemLanguage _systemLanguage = SystemLanguage.English;

        public static string persistentDataPath => Path.Combine(_dataRoot, "persistent");

        public static string streamingAssetsPath => Path.Combine(_dataRoot, "streaming");

        public static string temporaryCachePath => Path.Combine(_dataRoot, "temp");

        public static string dataPath => Path.Combine(_dataRoot, "data");

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static bool isFocused { get; internal set; } = true;

        public static string version => _version;

        public static string productName => _productName;

        public static string companyName => _companyName;

        public static string identifier => "com." + _companyName + "." + _productName;

        /// <summary>
        /// This is English unless _systemLanguage is changed; Unity reads it from the operating
        /// system.
        /// </summary>
        public static SystemLanguage systemLanguage => _systemLanguage;

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        /// <summary>Set once Quit was asked and the wantsToQuit handlers agreed; the host then stops.</summary>
        internal static bool QuitRequested => _quitRequested;

        public static void Quit() => Quit(0);

        /// <summary>
        /// exitCode is not kept here, unlike Unity, which ends the process with it.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            _quitRequested = true;
        }

        public static void Unload() => Quit();

        /// <summary>
        /// This only logs the URL; Unity hands it to the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>At the end of the frame in which Quit was accepted: OnApplicationQuit, quitting, then every object is destroyed.</summary>
        internal static void QuitIfRequested()
        {
            if (!_quitRequested || _quitDone)
            {
                return;
            }
            _quitDone = true;
            Engine.SendToAll("OnApplicationQuit");
            Invoke(quitting);
            PlayerPrefs.Save();
            foreach (SceneManagement.SceneData scene in SceneManagement.SceneManager.LoadedWithDontDestroyOnLoad())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    Engine.DestroyNow(root);
                }
            }
            Invoke(unloading);
        }

        private static void Invoke(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void SetFocus(bool focus)
        {
            isFocused = focus;
            Engine.SendToAll("OnApplicationFocus", focus);
            focusChanged?.Invoke(focus);
        }

        internal static void RaiseLowMemory() => lowMemory?.Invoke();

        [ThreadStatic]
        private static bool _inLogHandler;

        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            if (_inLogHandler)
            {
                return;
            }
            _inLogHandler = true;
            try
            {
                logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
                if (Engine.MainThreadId < 0 || Thread.CurrentThread.ManagedThreadId == Engine.MainThreadId)
                {
                    logMessageReceived?.Invoke(message, stackTrace, type);
                }
                else
                {
                    Engine.Context.Post(_ => logMessageReceived?.Invoke(message, stackTrace, type), null);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in a log handler: " + e);
            }
            finally
            {
                _inLogHandler = false;
            }
        }

        internal static void SetDataFolder(string root)
        {
            _dataRoot = Path.GetFullPath(root);
            Directory.CreateDirectory(persistentDataPath);
            Directory.CreateDirectory(temporaryCachePath);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            wantsToQuit = null;
            quitting = null;
            unloading = null;
            focusChanged = null;
            lowMemory = null;
            _quitRequested = false;
            _quitDone = false;
            isFocused = true;
            targetFrameRate = -1;
            runInBackground = false;
            backgroundLoadingPriority = ThreadPriority.BelowNormal;
        }
    }
}
