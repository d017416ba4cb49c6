/*
 * Owns the render scale, which lives on the active URP pipeline asset and is mirrored into the
 * options profile under savedOption. The saved value is pushed back onto the asset at startup,
 * whenever the profile reports this option's key, and whenever RuntimeURPInstanceHandler reports a
 * new pipeline instance. The last case gives a replaced asset the stored scale.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class RenderScaleOptionHandler : SingletonInitializationBehaviour<RenderScaleOptionHandler>
{
    [SerializeField]
    private SavedOptionConfig savedOption;

    /// <summary>
    /// Default choices run from 0.5 to 2 in steps of 0.25, and RenderScaleOptionEntry lists them in
    /// this order.
    /// </summary>
    [SerializeField]
    private List<float> _allowedRenderScales = new List<float>() { 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f };
    public List<float> AllowedRenderScales => this._allowedRenderScales;

    public bool IsUsingURP => RuntimeURPInstanceHandler.RenderPipelineAsset != null;

    [CheatGuiDisplayable(true, true, true)]
    [ShowNativeProperty]
    public float RenderScale
    {
        get
        {
            // Without a URP asset, the getter reports 1 and the setter does nothing, so neither
            // the profile nor any listener is updated.
            if (!this.IsUsingURP)
            {
                return 1f;
            }
            return RuntimeURPInstanceHandler.RenderPipelineAsset.renderScale;
        }
        set
        {
            if (this.IsUsingURP)
            {
                RuntimeURPInstanceHandler.RenderPipelineAsset.renderScale = value;
                // Every successful set also saves the value and raises SetChanged, including sets
                // that come from UpdateOption.
                this.optionsProfile.SetFloatOptionValue(savedOption, value);
                SetChanged();
            }
        }
    }

    [Injected]
    private OptionsProfile optionsProfile;

    protected override IEnumerable AwakeEx()
    {
        yield return
            WaitAll(
                base.AwakeEx(),
                base.GetService(out optionsProfile)
            );

        optionsProfile.OptionChanged += OptionsProfile_OptionChanged;
        RuntimeURPInstanceHandler.OnRenderPipelineInstanceChanged += RuntimeURPInstanceHandler_OnRenderPipelineInstanceChanged;

        UpdateOption();
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();

        optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
        RuntimeURPInstanceHandler.OnRenderPipelineInstanceChanged -= RuntimeURPInstanceHandler_OnRenderPipelineInstanceChanged;
    }

    private void RuntimeURPInstanceHandler_OnRenderPipelineInstanceChanged()
    {
        UpdateOption();
    }

    private void OptionsProfile_OptionChanged(string option)
    {
        if (option != this.savedOption.OptionKey) return;
        UpdateOption();
    }

    private void UpdateOption()
    {
        this.RenderScale = optionsProfile.GetFloatOptionValue(savedOption);
    }
}
