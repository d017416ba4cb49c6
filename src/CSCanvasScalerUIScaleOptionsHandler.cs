/*
 * Connects three optional saved options (controller, keyboard and touch UI scale) to the GameSDK
 * config. AwakeEx waits until the options profile service is resolved. It then gives each
 * configured entry a callback that reads that option's float value from the profile. Last, it
 * subscribes to option changes, and that subscription is removed in OnDestroyEx. Only changes to
 * one of the configured keys call SetChanged; unrelated options are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;

public class CSCanvasScalerUIScaleOptionsHandler : SingletonInitializationBehaviour<CSCanvasScalerUIScaleOptionsHandler>
{
    [SerializeField]
    SavedOptionConfig savedOption_ControllerUIScale;
    [SerializeField]
    SavedOptionConfig savedOption_KeyboardUIScale;
    [SerializeField]
    SavedOptionConfig savedOption_TouchUIScale;

    [Injected]
    OptionsProfile optionsProfile;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out optionsProfile)
            );

        if(savedOption_ControllerUIScale != null)
        {
            // The lambda captures the profile and the entry, so each call of the evaluator reads
            // the current saved value rather than one copied now.
            ZALVETIA.GameSDK.Config_GameSDK.controllerUIScaleEval = () => optionsProfile.GetFloatOptionValue(savedOption_ControllerUIScale);
        }
        if (savedOption_KeyboardUIScale != null)
        {
            ZALVETIA.GameSDK.Config_GameSDK.keyboardUIScaleEval = () => optionsProfile.GetFloatOptionValue(savedOption_KeyboardUIScale);
        }
        if(savedOption_TouchUIScale != null)
        {
            ZALVETIA.GameSDK.Config_GameSDK.touchUIScaleEval = () => optionsProfile.GetFloatOptionValue(savedOption_TouchUIScale);
        }

        optionsProfile.OptionChanged += OptionsProfile_OptionChanged;
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();

        // Unsubscribes the handler added at the end of AwakeEx so the profile no longer calls back
        // into a destroyed object.
        optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
    }

    void OptionsProfile_OptionChanged(string option)
    {
        // Returns early only when the key matches none of the non-null entries. A null entry
        // counts as no match, so with only the keyboard entry set, only its OptionKey reaches
        // SetChanged.
        if ((savedOption_ControllerUIScale == null || option != savedOption_ControllerUIScale.OptionKey) && 
            (savedOption_KeyboardUIScale == null || option != savedOption_KeyboardUIScale.OptionKey) && 
            (savedOption_TouchUIScale == null || option != savedOption_TouchUIScale.OptionKey)
            )
        {
            return;
        }

        SetChanged();
    }
}
