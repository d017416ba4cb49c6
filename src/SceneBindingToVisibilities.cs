/*
 * Shows content only after the bound scene has been recorded as loaded before, going by the scene
 * handler's reward check.
 */
using ZALVETIA.Essentials;
using System.Collections;

public class SceneOnceLoadedVisibility : Visibility<IBinding<SceneReference>>
{
    [Injected]
    private SingleSceneHandler singleSceneHandler = null;
    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out singleSceneHandler));
    }
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        if (!Source.IsBound)
        {
            // When unbound, the inherited invert flag is passed in as the visibility value.
            SetVisible(invert, false);
            return;
        }
        SetVisible(singleSceneHandler.SceneOnceLoaded(Source.Data.SceneName), false);
    }
}
public class SceneReferenceDefaultValueRootBinding : DefaultValueRootBinding<SceneReference> { }
