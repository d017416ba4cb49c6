/*
 * Lets the cheat GUI read and set the render scale of the URP asset assigned to the current
 * quality level.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class CheatSetRenderScale : MonoBehaviour
{
    [CheatGuiDisplayable]
    public float RenderScale
    {
        get
        {
            try
            {
                // If the level has no asset, or one that is not URP, the cast yields null and the
                // access throws, so the getter reports 1.
                return (QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset).renderScale;
            }
            catch (Exception)
            {
                return 1;
            }
        }
        set
        {
            // The same failure is swallowed here, so the write then does nothing.
            try
            {
                (QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset).renderScale = value;
            }
            catch (Exception)
            {
            }
        }
    }
}
