/*
 * Writes a bone's local position into a material vector property as a texture offset, so an
 * animated transform can drive the eye region of a printed-brick texture. AwakeEx resolves the
 * transform binding by name before anything else runs. After that, LateUpdate reads the bound
 * transform every frame, snaps its position and scales it into texture units.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

/// <summary>
/// Unity's DefaultExecutionOrder at 32000 makes this LateUpdate run after scripts with lower order
/// values, so it reads the bone after their updates.
/// </summary>
[DefaultExecutionOrder(32000)]
public class AnimatablePrintedBrick_MaterialPropertySetter : AMaterialPropertySetter
{
    // must match with InspectorAnimationPlayer
    private const float textureSpacing = .5f;
    // must match with tools
    private const float transformSpacing = .025f;
    // must match with shader
    private const float transformToTexture = (1f / transformSpacing) * textureSpacing;

    // must match with shader
    [SerializeField] private string eyesOffsetPropertyName = "_Offset";

    
    // must match with tools
    public const string eyesMappingTransformName = "Armature_BunnyL_Eye_Target.L";

    /// <summary>
    /// Resolved in AwakeEx via GetService, using eyesMappingTransformBindingName as the lookup
    /// name.
    /// </summary>
    [Injected] private IBinding<Transform> eyesMappingTransformBinding;
    [SerializeField] private string eyesMappingTransformBindingName;
    
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), 
            GetService(out eyesMappingTransformBinding, eyesMappingTransformBindingName));
    }
    
    void LateUpdate()
    {
        // In play mode, an unbound binding skips the frame. Outside play mode the IsBound check is
        // not made and Data is read directly.
        if (Application.isPlaying)
        {
            if (!eyesMappingTransformBinding.IsBound) return;
        }
        
        var material = GetMaterial(materialIdx);
        var eyesMappingTransform = eyesMappingTransformBinding.Data;
       
        // transformToTexture is (1 / 0.025) * 0.5 = 20, so each 0.025 of bone movement becomes one
        // 0.5 texture step. For example, a rounded local x of 0.05 gives an offset of 1.0.
        var localPosition = transformToTexture * eyesMappingTransform.localPosition.Round(transformSpacing);

        material.SetVector(eyesOffsetPropertyName, localPosition);
    }
}
