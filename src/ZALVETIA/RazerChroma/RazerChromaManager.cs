/*
 * Brings up the native Chroma animation runtime once, shuts it down again, and reports the outcome
 * through the inherited State. Initialize first checks the installed DLL with
 * IsChromaSDKAvailable, then registers a managed log callback and calls InitSDK. Only a success
 * result records streaming support and moves State to Available; every other exit from the try
 * ends Unavailable through the finally block. DeInitialize runs the native shutdown calls only
 * when the system was Available and the log callback pointer had been set.
 */
using System;
using ZALVETIA.Essentials;
using ChromaSDK;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZALVETIA.RazerChroma
{
    [UnityEngine.DisallowMultipleComponent]
    public class RazerChromaManager : SingletonSystem<RazerChromaManager>
    {
        /// <summary>
        /// Set only after InitSDK succeeds; stays false on any failed initialisation.
        /// </summary>
        private bool _mSupportsStreaming;
        public bool SupportsStreaming => _mSupportsStreaming;

        /// <summary>
        /// Non-zero once the log callback has been registered, which DeInitialize uses to tell that
        /// initialisation reached the native calls.
        /// </summary>
        nint cppFuncDelegatePtr = IntPtr.Zero;
        private event CppFuncDelegate cppFuncDelegate;
        private delegate void CppFuncDelegate(string message);

        /// <summary>
        /// Waits out a concurrent initialisation, then returns if the outcome is already known.
        /// </summary>
        protected override async void Initialize(bool userAction)
        {
            // Because Initialize is async void, a second caller spins here, yielding each time,
            // until the first one leaves Initializing.
            while (State == SystemState.Initializing)
               await Task.Yield();
            if (State == SystemState.Unavailable || State == SystemState.Available)
                return;
            // Only NotInitialized goes on; any other state found after waiting is logged and
            // ignored.
            if (State != SystemState.NotInitialized)
            {
                CSDebug.LogError($"Tried to initialize {nameof(RazerChromaManager)} while in State {State}.");
                return;
            }

            try
            {
                // Initializing is set inside the try, so the finally block resets it on every
                // exit, including exceptions.
                State = SystemState.Initializing;

                // Checks the runtime file and version before any native call.
                bool isAvailable = IsChromaSDKAvailable();
                if(!isAvailable)
                {
                   CSDebug.Log("Chroma SDK is not available on this machine (Dll not found)");
                   return;
                }

                ChromaAnimationAPI._sStreamingAssetPath = UnityEngine.Application.streamingAssetsPath;

                // Passed by reference to InitSDK; the title and description both use the product
                // name, and both author fields use the company name.
                var appinfotype = new APPINFOTYPE
                {
                    Title = UnityEngine.Application.productName,
                    Description = UnityEngine.Application.productName,
                    Author_Name = UnityEngine.Application.companyName,
                    Author_Contact = UnityEngine.Application.companyName,
                    SupportedDevice = (uint)(
                        0x01 |
                        0x02 |
                        0x04 |
                        0x08 |
                        0x10 |
                        0x20
                    ),
                    Category = 1
                };

                try
                {
                    // The delegate stays referenced in this field while its pointer is handed to
                    // native code.
                    cppFuncDelegate += (s) => CSDebug.Log(s);
                    cppFuncDelegatePtr = Marshal.GetFunctionPointerForDelegate(cppFuncDelegate);
                    var returnValue = ChromaAnimationAPI.SetLogDelegate(cppFuncDelegatePtr);

                    var result = ChromaAnimationAPI.InitSDK(ref appinfotype);
                    switch (result)
                    {
                        // Streaming support is read before State becomes Available, so an
                        // exception from that call leaves Initializing for the finally to turn
                        // into Unavailable.
                        case RazerErrors.RZRESULT_SUCCESS:
                            _mSupportsStreaming = ChromaAnimationAPI.CoreStreamSupportsStreaming();
                            State = SystemState.Available;
                            break;
                        // These returns leave State at Initializing, and the finally converts it
                        // to Unavailable; only the signature case logs at error level.
                        case RazerErrors.RZRESULT_DLL_NOT_FOUND:
                            CSDebug.Log("Chroma DLL is not found! " + RazerErrors.GetResultString(result));
                            return;
                        case RazerErrors.RZRESULT_DLL_INVALID_SIGNATURE:
                            CSDebug.LogError("Chroma DLL has an invalid signature! " + RazerErrors.GetResultString(result));
                            return;
                        default:
                            CSDebug.Log("Failed to initialize Chroma! " + RazerErrors.GetResultString(result));
                            return;
                    }

                }
                catch (Exception e)
                {
                    // The exception is logged as a warning and swallowed; State is still
                    // Initializing, so the system ends unavailable.
                    CSDebug.LogWarning($"Chroma DLL exception! {e}");
                }


            }
            finally
            {
                // Any early return or failure leaves the system marked unavailable instead of
                // stuck initialising.
                if (State == SystemState.Initializing)
                    State = SystemState.Unavailable;
            }
        }

        public override void DeInitialize()
        {
            // Captured before the base call so the check below uses the state as it was on entry.
            var wasAvailable = State == SystemState.Available;
            base.DeInitialize();

            // Native shutdown is skipped when initialisation never registered the callback or
            // never succeeded.
            if (cppFuncDelegatePtr == IntPtr.Zero || !wasAvailable)
                return;

            ChromaAnimationAPI.StopAll();
            ChromaAnimationAPI.CloseAll();
            ChromaAnimationAPI.UninitAPI();

            // Only this final result is checked, and a failure is only logged.
            var result = ChromaAnimationAPI.Uninit();
            if(result != RazerErrors.RZRESULT_SUCCESS)
                CSDebug.LogError("Failed to uninitialize Chroma!");
        }

        /// <summary>
        /// Requires the 64-bit runtime at version 3.20.2 or later; an unparsable version counts as
        /// unavailable.
        /// </summary>
        public static bool IsChromaSDKAvailable()
        {
            try
            {
                // Only this fixed install path is checked; a runtime installed anywhere else
                // counts as unavailable.
                string dllPath = @"C:\Program Files\Razer Chroma SDK\bin\RzChromaSDK64.dll";
                if(!new FileInfo(dllPath).Exists)
                   return false;

                string[] splits = FileVersionInfo.GetVersionInfo(dllPath).ProductVersion.Split('.');
                if (splits.Length < 3)
                    return false;

                if (splits.Length < 3)
                    return false;
                if (!int.TryParse(splits[0], out int major))
                    return false;
                if (!int.TryParse(splits[1], out int minor))
                    return false;
                if (!int.TryParse(splits[2], out int release))
                    return false;
                // Worked cases: 3.20.1 fails at the release check, 3.21.0 passes because its minor
                // is above 20, and 4.0.0 passes because its major is above 3.
                if (major < 3)
                    return false;
                // 0020 is the integer 20; a version read as 3.19.x fails here.
                if (major == 3 && minor < 0020)
                    return false;
                if (major == 3 && minor == 0020 && release < 2)
                    return false;
                return true;

            }
            catch (Exception e)
            {
                // File or version-read exceptions are logged and fall through to return false.
                UnityEngine.Debug.LogErrorFormat("The ChromaSDK is not available! Exception={0}", e);
            }
            return false;
        }

    }
}
