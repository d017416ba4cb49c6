/*
 * Drives the eye and mouth offsets of a minifigure face material from two animated target
 * transforms. AwakeEx resolves both transform bindings by name. LateUpdate then snaps each
 * target's local position and converts it into texture units on the material. In play mode it
 * waits until both bindings are bound.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

/// <summary>
/// DefaultExecutionOrder 32000 puts this LateUpdate after lower-ordered scripts, so it reads the
/// animated targets once they have moved.
/// </summary>
[DefaultExecutionOrder(32000)]
public class MinifigureFacialAnimations_MaterialPropertySetter : AMaterialPropertySetter
{
    // must match with NIH_FACE_TEXTURE
    private const float textureSpacing = .25f;
    // must match with tools
    private const float transformSpacing = .0125f;
    // must match with shader
    private const float transformToTexture = (1f / transformSpacing) * textureSpacing;

    // must match with shader
    [SerializeField] private string eyesOffsetPropertyName = "Offset_Eyes";
    [SerializeField] private string mouthOffsetPropertyName = "Offset_Mouth";
    
    // must match with tools
    public const string eyesMappingTransformName = "Eyes_Target";
    public const string mouthMappingTransformName = "Mouth_Target";
    
    [Injected] private IBinding<Transform> eyesMappingTransformBinding;
    [SerializeField] private string eyesMappingTransformBindingName;

    [Injected] private IBinding<Transform> mouthMappingTransformBinding;
    [SerializeField] private string mouthMappingTransformBindingName;
    
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
            GetService(out eyesMappingTransformBinding, eyesMappingTransformBindingName),
            GetService(out mouthMappingTransformBinding, mouthMappingTransformBindingName));
    }
    
    void LateUpdate()
    {
        if (Application.isPlaying)
        {
            // If either binding is unbound, neither property is written, so eyes and mouth stay in
            // step. Outside play mode this check is skipped.
            if (!eyesMappingTransformBinding.IsBound || !mouthMappingTransformBinding.IsBound) return;
        }
        
        var material = GetMaterial(materialIdx);
        var eyesMappingTransform = eyesMappingTransformBinding.Data;
        var mouthMappingTransform = mouthMappingTransformBinding.Data;

        // For example, a rounded local x of 0.025 gives 0.025 * 20 = 0.5, which is two 0.25 cells
        // across the face texture.
        var eyes = transformToTexture * eyesMappingTransform.localPosition.Round(transformSpacing);
        var mouth = transformToTexture * mouthMappingTransform.localPosition.Round(transformSpacing);

        material.SetVector(eyesOffsetPropertyName, eyes);
        material.SetVector(mouthOffsetPropertyName, mouth);
    }
}
