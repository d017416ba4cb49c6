/*
 * Unity singleton that owns the Galaxy SDK's lifetime through a SystemState machine. Initialize
 * moves Offline to Initializing, calls GalaxyInstance.Init with the inspector credentials, and
 * ends in Initialized or back in Offline on any exception. While State is Initialized, Update
 * pumps GalaxyInstance.ProcessData every frame. DeInitialize shuts the SDK down and always leaves
 * State as Offline, so Initialize can run again.
 */
using System.Threading.Tasks;

using UnityEngine;
using Galaxy.Api;
using ZALVETIA.Essentials;

public class GOGManager : SingletonSystem<GOGManager>
{
    //******************************************************************************

    [SerializeField] private string _clientID;
        public string ClientID => _clientID;

    [SerializeField] private string _clientSecret;
        public string ClientSecret => _clientSecret;

    //******************************************************************************

    protected override async void Initialize(bool userAction)
    {
        switch (State)
        {
            case SystemState.Online:
            case SystemState.Initialized:
                return;
            case SystemState.Offline:
                try
                {
                    // State is set before Init runs, so another Initialize call made meanwhile
                    // takes the waiting branch instead of initializing twice.
                    State = SystemState.Initializing;
                    if (DebugLog)
                    {
                        Debug.Log("[GOGManager] GalaxyInstance.Init()");
                    }
                    GalaxyInstance.Init(new InitParams(ClientID, ClientSecret));
                    if (DebugLog)
                    {
                        Debug.Log("[GOGManager]: Initialized successfully", this);
                    }

                    State = SystemState.Initialized;
                }
                catch (GalaxyInstance.Error error)
                {
                    Debug.LogError($"[GOGManager] GalaxyInstance.Init failed with error:\n{error}");
                    // Returning to Offline on any failure lets a later Initialize call retry from
                    // the start.
                    State = SystemState.Offline;
                }
                catch (System.Exception exception)
                {
                    Debug.LogError($"[GOGManager] GalaxyInstance.Init exception:\n{exception}");
                    State = SystemState.Offline;
                }
                break;
            case SystemState.Initializing:
                // Yields repeatedly until the call that is initializing sets State to Initialized
                // or Offline; this branch does not report which one it was.
                while (State == SystemState.Initializing)
                {
                    await Task.Yield();
                }
                break;
            default:
                // Reached for any other state, for example ShuttingDown; State is left unchanged.
                Debug.LogError($"[GOGManager] Tried to initialize GOGManager while in State {State}.");
                break;
        }
    }

    //******************************************************************************

    public override void DeInitialize()
    {
        // Leaving Initialized first stops Update from calling ProcessData while Shutdown runs.
        State = SystemState.ShuttingDown;
        if (DebugLog)
        {
            Debug.Log("[GOGManager] GalaxyInstance.Shutdown()");
        }
        try
        {
            GalaxyInstance.Shutdown(true);
        }
        catch (GalaxyInstance.Error error)
        {
            Debug.LogError($"[GOGManager] GalaxyInstance.Shutdown failed with error:\n{error}");
            State = SystemState.Offline;
        }
        catch (System.Exception exception)
        {
            Debug.LogError($"[GOGManager] GalaxyInstance.Shutdown exception:\n{exception}");
            State = SystemState.Offline;
        }
        // Whether Shutdown succeeded or threw, State ends as Offline.
        State = SystemState.Offline;
    }

    //******************************************************************************

    private void Update()
    {
        // ProcessData runs only in Initialized, so it is not called while starting, shutting down
        // or offline.
        if (State != SystemState.Initialized)
        {
            return;
        }

        try
        {
            GalaxyInstance.ProcessData();
        }
        catch (System.Exception exception)
        {
            // The exception is logged and swallowed so that one failing frame does not stop
            // ProcessData from running in later frames.
            Debug.LogError($"[GOGManager] GalaxyInstance.ProcessData exception:\n{exception}");
        }
    }

    //******************************************************************************
}
