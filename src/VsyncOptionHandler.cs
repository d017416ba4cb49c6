/*
 * Stores the vsync setting as an int in the options profile. Once that service is available, it
 * installs callbacks in Config_Essentials that derive a target frame rate and a vsync mode from
 * the setting.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using System.Collections;
using UnityEngine;

public class VsyncOptionHandler : SingletonInitializationBehaviour<VsyncOptionHandler>
{
    [SerializeField]
    private SavedOptionConfig savedOption = default;

    [Injected]
    private OptionsProfile optionsProfile = default;

    [CheatGuiDisplayable]
    public int VSync
    {
        get
        {
            return optionsProfile.GetIntOptionValue(savedOption);
        }
        set
        {
            optionsProfile.SetIntOptionValue(savedOption, value);
        }
    }

    [CheatGuiDisplayable(false)]
    private float FPS
    {
        get
        {
            switch (VSync)
            {
                // -1 means unlimited (999). 0 uses the display rate clamped to 60..999. Other
                // values divide the display rate, e.g. 144 / 2 = 72, clamped to 16..999.
                case -1: return 999;
                case 0: return Mathf.Clamp(Screen.currentResolution.refreshRate, 60, 999);
                default: return Mathf.Clamp((float)Screen.currentResolution.refreshRate / (float)VSync, 16, 999);
            }
        }
    }

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out optionsProfile)
        );

        Config_Essentials.highFPSEval = () => FPS;
        // The unlimited setting (-1) becomes 0 before the cast.
        Config_Essentials.highVSyncEval = () => (Config_Essentials.VSync)Mathf.Max(VSync, 0);
    }
		
}
