/*
 * Points a shared camera look-at binding at the configured cameraLookAt Transform when the scene
 * name in one binding equals the scene name of the scene reference in another. The three bindings
 * are fetched by their configured names during startup. The comparison runs again on every service
 * change.
 */
using TelroDex;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

public class CurrentSceneMapCameraTargetBinder : InitializationBehaviour
{
    [SerializeField]
    Transform cameraLookAt;
    [Injected]
    IBinding<string> loadedSceneNameBinding;
    [SerializeField]
    string loadedSceneNameBindingName;
    [Injected]
    IBinding<SceneReference> correspondingSceneBinding;
    [SerializeField]
    string correspondingSceneBindingName;
    [Injected]
    RootBinding<Transform> cameraLookAtBinding;
    [SerializeField]
    string cameraLookAtBindingName;

    protected override IEnumerable AwakeEx()
    {
        return WaitAll(base.AwakeEx(),
            GetService(out loadedSceneNameBinding, loadedSceneNameBindingName, false, true, true),
            GetService(out correspondingSceneBinding, correspondingSceneBindingName, false, true, true),
            GetService(out cameraLookAtBinding, cameraLookAtBindingName, false, true, false));
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        // Both source bindings must be bound; until then the look-at binding is left as it is.
        if (!loadedSceneNameBinding.IsBound || !correspondingSceneBinding.IsBound) return;
        if (loadedSceneNameBinding.Data == correspondingSceneBinding.Data.SceneName)
        {
            cameraLookAtBinding.SetImmediate(cameraLookAt);
        }
    }
}
