using ZALVETIA.Essentials;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

/// <summary>
/// Waits for the splash screen to finish, then loads one scene after a fixed delay, either blocking
/// or async with a raised background loading priority.
/// </summary>
public class LoadSceneOnEnable : MonoBehaviour
{
    [SerializeField]
    private string sceneName = "";
    [SerializeField]
    private bool async;

    [SerializeField]
    private ThreadPriority asyncThreadPriority = ThreadPriority.High;

    [SerializeField]
    private float loadDelay = 0.2f;

    private async void OnEnable()
    {
        CSDebug.Log($"{nameof(LoadSceneOnEnable)} starting splash at {SystemTime.timeSinceLaunch} sec");

        // Polled once per frame rather than awaited on an event, so the load starts on the first
        // frame after the splash reports finished.
        while (!SplashScreen.isFinished)
        {
            await Task.Yield();
        }

        CSDebug.Log($"{nameof(LoadSceneOnEnable)} finished at {SystemTime.timeSinceLaunch} sec");

        // Always delay loading by the configured delay.
        await Task.Delay((int)(this.loadDelay * 1000f));

        if (this.async)
        {
            // Set priority to high for loading and restore it after scene has been loaded
            ThreadPriority defaultPriority = Application.backgroundLoadingPriority;
            // Restored only after the async load completes; if the load throws, the raised
            // priority stays in effect.
            Application.backgroundLoadingPriority = this.asyncThreadPriority;
            // Boost the CPU power on Nintendo Switch while we load the scene
            using (var boostHandle = NintendoSwitchCPUBoostHandle.AcquireBoostHandle())
            {
                // The boost handle is disposed when this await returns, so the boost covers the
                // whole async load.
                await CSSceneManager.LoadSceneAsync(this.sceneName, false, true, true);
            }
            Application.backgroundLoadingPriority = defaultPriority;
        }
        else
        {
            SceneManager.LoadScene(this.sceneName);
        }
    }
}
