/*
 * Turns shadow casting off and back on for mesh renderers under this object's parent. This happens
 * only through the cheat GUI, once at Start, or by following an integer option of the options
 * profile. The renderers are gathered on the first disable call, and only those casting shadows at
 * that moment are kept, so re-enabling touches only that set. While enabled it listens for option
 * changes; on disable it stops listening and restores shadows.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisableShadowsOnTerrain : InitializationBehaviour
{
    public enum DisableType
    {
        DisableManually,
        DisableOnStart,
        BasedOnProfile,
    }

    /// <summary>
    /// Supplies the option key that change notifications are compared with and that is read as an
    /// int.
    /// </summary>
    public SavedOptionConfig config;
    [SerializeField] private DisableType disableType;
    [Injected] private OptionsProfile optionsProfile;
    /// <summary>
    /// Null until the first DisableShadows call; EnableShadows does nothing while it is null.
    /// </summary>
    private List<MeshRenderer> shadowRenderers;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),GetService(out optionsProfile));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        optionsProfile.OptionChanged += OptionsProfile_OptionChanged;
        if (disableType == DisableType.BasedOnProfile)
        {
            SetShadowsBasedOnQualityOption();
        }
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
        // Restores shadows so that turning the component off does not leave renderers shadowless;
        // this is a no-op if DisableShadows never ran.
        EnableShadows();
    }

    private void OptionsProfile_OptionChanged(string optionName)
    {
        if (optionName != config.OptionKey)
        {
            return;
        }

        if (disableType == DisableType.BasedOnProfile)
        {
            SetShadowsBasedOnQualityOption();
        }
    }

    private void SetShadowsBasedOnQualityOption()
    {
        // If the option has no int value, the shadow state is left unchanged.
        if (optionsProfile.GetIntOptionValue(config.OptionKey, out int optionValueInt))
        {
            //quality option is set to shadows off -> disable shadows
            if (optionValueInt == 0)
            {
                DisableShadows();
            }
            else
            {
                EnableShadows();
            }
        }
    }

    void Start()
    {
        if (disableType == DisableType.DisableOnStart)
        {
            DisableShadows();
        }
    }

    [CheatGuiInvokable(true, true)]
    public void DisableShadows()
    {
        if(shadowRenderers == null)
        {
            shadowRenderers = new List<MeshRenderer>();
            // Collects only once; later calls reuse the list, so renderers added afterwards are
            // not affected.
            GetAllShadowRenderers(transform.parent);
        }
        foreach(var renderer in shadowRenderers)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    [CheatGuiInvokable(true, true)]
    public void EnableShadows()
    {
        if(shadowRenderers == null)
        {
            return;
        }
        foreach (var renderer in shadowRenderers)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }
    }

    private void GetAllShadowRenderers(Transform parent)
    {
        MeshRenderer[] all = parent.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in all)
        {
            // Renderers in other modes, such as TwoSided or ShadowsOnly, are skipped, so
            // EnableShadows never switches them to On.
            if(renderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On)
            {
                shadowRenderers.Add(renderer);
            }
        }
    }
}
