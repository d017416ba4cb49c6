/*
 * Applies the saved SMAA toggle and quality level to the URP data of every camera that registered
 * a CameraSMAAOptionRegistrar. Once the options profile is injected, it caches both values and
 * pushes them to all registered cameras. It applies them again whenever either option changes in
 * the profile, and it configures each newly registered camera as it arrives. The cheat GUI
 * properties write to the profile and then re-apply.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class SMAAOptionHandler : SingletonInitializationBehaviour<SMAAOptionHandler>
{
    [SerializeField]
    private SavedOptionConfig savedOption_useSMAA = default;

    [SerializeField]
    private SavedOptionConfig savedOption_qualityLevel = default;

    [SerializeField, CheatGuiDisplayable]
    private bool allowSMAAOnLowQualityLevel = false;

    [CheatGuiDisplayable]
    private bool SMAA
    {
        get { return optionsProfile.GetBoolOptionValue(savedOption_useSMAA); }
        set
        {
            optionsProfile.SetBoolOptionValue(savedOption_useSMAA, value);
            UpdateOption();
        }
    }

    [Injected]
    private OptionsProfile optionsProfile = default;

    [CheatGuiDisplayable]
    private int QualityLevel
    {
        get
        {
            return optionsProfile.GetIntOptionValue(savedOption_qualityLevel);
        }
        set
        {
            optionsProfile.SetIntOptionValue(savedOption_qualityLevel, value);
            UpdateOption();
        }
    }

    /// <summary>
    /// Cached copies filled by UpdateOption; Camera_UpdateSMAA reads only these, so a newly
    /// registered camera gets the current values without a profile lookup.
    /// </summary>
    private bool useSMAA = false;

    private int qualityLevel = 0;

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out optionsProfile)
        );

        // Subscribing only after the service wait ensures optionsProfile is set before the change
        // handler can read from it.
        Registry<CameraSMAAOptionRegistrar>.ElementAdded += Camera_UpdateSMAA;
        optionsProfile.OptionChanged += OptionsProfile_OptionChanged;

        UpdateOption();
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        Registry<CameraSMAAOptionRegistrar>.ElementAdded -= Camera_UpdateSMAA;
        optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
    }

    private void OptionsProfile_OptionChanged(string option)
    {
        if (option != savedOption_useSMAA.OptionKey &&
            option != savedOption_qualityLevel.OptionKey)
        {
            return;
        }

        UpdateOption();
    }

    private void UpdateOption()
    {
        useSMAA = optionsProfile.GetBoolOptionValue(savedOption_useSMAA);
        qualityLevel = optionsProfile.GetIntOptionValue(savedOption_qualityLevel);

        foreach (var camRegistrar in Registry<CameraSMAAOptionRegistrar>.Elements)
        {
            Camera_UpdateSMAA(camRegistrar);
        }
    }

    private void Camera_UpdateSMAA(CameraSMAAOptionRegistrar cameraRegistrar)
    {
        // Level 0 forces SMAA off unless explicitly allowed. This overwrites the cached useSMAA,
        // so it stays off for later cameras until UpdateOption reloads it. For example, with SMAA
        // on, level 0 and not allowed, antialiasing becomes None.
        if (qualityLevel == 0 && !allowSMAAOnLowQualityLevel)
        {
            useSMAA = false;
        }
        cameraRegistrar.CamData.antialiasing = useSMAA ? AntialiasingMode.SubpixelMorphologicalAntiAliasing : AntialiasingMode.None;
        // Levels above 1 clamp to 1 and negative levels to 0, so only the first two quality values
        // are used; level 2 maps to 1.
        cameraRegistrar.CamData.antialiasingQuality = (AntialiasingQuality)Mathf.Clamp(qualityLevel, 0, 1);
    }

}
