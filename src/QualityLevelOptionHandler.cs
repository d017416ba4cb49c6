/*
 * Maps the saved integer quality option to a URP setup: level 1 selects the medium pipeline asset
 * and renderer data, 2 selects the high ones, and any other value selects the low ones. The level
 * is applied at startup and again whenever the profile reports a change to this option's key.
 * Applying a level first swaps the pipeline asset through RuntimeURPInstanceHandler when the tier
 * has one assigned. It then writes the tier's renderer data into the current asset's private
 * renderer list via reflection and asks the asset to rebuild its renderers.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using ZALVETIA.Essentials;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class QualityLevelOptionHandler : SingletonInitializationBehaviour<QualityLevelOptionHandler>
{
    [SerializeField]
    private SavedOptionConfig savedOption_qualityLevel;

    [Injected]
    private OptionsProfile optionsProfile;

    [Header("Low")]
    [SerializeField]
    private UniversalRenderPipelineAsset lowRenderPipeline;

    [SerializeField]
    private ScriptableRendererData[] lowRendererAssets;
    private ScriptableRendererData[] lowRendererAssetsInstances;

    [Header("Medium")]
    [SerializeField]
    private UniversalRenderPipelineAsset mediumRenderPipeline;

    [SerializeField]
    private ScriptableRendererData[] mediumRendererAssets;
    private ScriptableRendererData[] mediumRendererAssetsInstances;

    [Header("High")]
    [SerializeField]
    private UniversalRenderPipelineAsset highRenderPipeline;

    [SerializeField]
    private ScriptableRendererData[] highRendererAssets;
    private ScriptableRendererData[] highRendererAssetsInstances;

    /// <summary>
    /// Clones are created on first use and reused for every later switch, so the serialized
    /// renderer data assets themselves are never handed to the pipeline.
    /// </summary>
    private ScriptableRendererData[] LowRendererAssetsInstances => this.lowRendererAssetsInstances ??= this.lowRendererAssets.Select(x => UnityEngine.Object.Instantiate(x)).ToArray();
    private ScriptableRendererData[] MediumRendererAssetsInstances => this.mediumRendererAssetsInstances ??= this.mediumRendererAssets.Select(x => UnityEngine.Object.Instantiate(x)).ToArray();
    private ScriptableRendererData[] HighRendererAssetsInstances => this.highRendererAssetsInstances ??= this.highRendererAssets.Select(x => UnityEngine.Object.Instantiate(x)).ToArray();

    /// <summary>
    /// Starting at -1 makes the first UpdateOption apply the stored level, unless the stored level
    /// is itself -1.
    /// </summary>
    private int qualityLevel = -1;

    protected override IEnumerable AwakeEx()
    {
        yield return
            WaitAll(
                base.AwakeEx(),
                base.GetService(out optionsProfile)
            );

        optionsProfile.OptionChanged += OptionsProfile_OptionChanged;

        // The change subscription stays in place, but no initial level is applied while the
        // application is quitting.
        if (AppStateHandler.ApplicationQuitting) yield break;

        UpdateOption();
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
    }

    private void OptionsProfile_OptionChanged(string option)
    {
        if (option != this.savedOption_qualityLevel.OptionKey) return;
        UpdateOption();
    }

    private void UpdateOption()
    {
        int newQualityLevel = optionsProfile.GetIntOptionValue(savedOption_qualityLevel);

        // Re-applying the same level is skipped, so the reflection calls run only on an actual
        // change.
        if (newQualityLevel == this.qualityLevel)
        {
            return;
        }

        this.qualityLevel = newQualityLevel;

        var rendererAssets = this.qualityLevel switch
        {
            1 => this.MediumRendererAssetsInstances,
            2 => this.HighRendererAssetsInstances,
            _ => this.LowRendererAssetsInstances
        };

        var renderPipelineAsset = this.qualityLevel switch
        {
            1 => this.mediumRenderPipeline,
            2 => this.highRenderPipeline,
            _ => this.lowRenderPipeline
        };

        // Without an asset for this tier, the current pipeline asset is kept, yet its renderer
        // list is still replaced below.
        if (renderPipelineAsset != null)
        {
            RuntimeURPInstanceHandler.SetRenderPipelineAsset(renderPipelineAsset);
        }

        // Order matters here. The list is written into whatever asset RuntimeURPInstanceHandler
        // holds after the optional swap, and CreateRenderers must follow so renderers are rebuilt
        // from the new list.
        URPARendererDataListField.SetValue(RuntimeURPInstanceHandler.RenderPipelineAsset, rendererAssets);
        CreateRenderersMethod.Invoke(RuntimeURPInstanceHandler.RenderPipelineAsset, null);
    }

    /// <summary>
    /// Both members are looked up once, when the type is initialized, by the internal names of
    /// URP's renderer list field and its renderer-building method.
    /// </summary>
    private static FieldInfo URPARendererDataListField = ReflectionExtensions.GetField(typeof(UniversalRenderPipelineAsset), "m_RendererDataList", false).field;
    private static MethodInfo CreateRenderersMethod = ReflectionExtensions.GetMethod(typeof(UniversalRenderPipelineAsset), "CreateRenderers", false).method;
}
