/*
 * Feeds a Binding<int> with the current value of one int option from the options profile and
 * refreshes it immediately when the profile reports that option's key. A missing or non-int config
 * disables the component during Awake, before base initialization and the service lookup run.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

public class SavedOptionConfigValueIntBinding : Binding<int>
{
    [SerializeField]
    private SavedOptionConfig intOptionConfig;
    
    [Injected]
    private OptionsProfile optionsProfile;

    protected override IEnumerable AwakeEx()
    {
        if (intOptionConfig == null)
        {
            this.enabled = false;
            yield break;
        }

        if (intOptionConfig.DataType != SavedOptionConfig.OptionDataType.Int)
        {
            CSDebug.LogError("Set intOptionConfig is no option of type int!", this);
            this.enabled = false;
            yield break;
        }

        yield return
            WaitAll(
                base.AwakeEx(),
                base.GetService(out optionsProfile, null, false, true, false)
            );
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // Subscribing on enable and unsubscribing on disable limits updates to the time the
        // binding is active.
        optionsProfile.OptionChanged += OptionsProfile_OptionChanged;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        // The profile may not be injected yet, for example when Awake disabled the component
        // before the lookup ran.
        if (optionsProfile != null)
        {
            optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
        }
    }

    private void OptionsProfile_OptionChanged(string optionKey)
    {
        // Changes to other option keys are ignored.
        if (intOptionConfig.OptionKey != optionKey) return;
        UpdateBindingImmediate();
    }

    protected override int GetData()
    {
        if (intOptionConfig == null)
        {
            return default;
        }

        return optionsProfile.GetIntOptionValue(intOptionConfig);
    }
}
