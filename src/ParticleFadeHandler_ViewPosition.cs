/*
 * Fades a child particle system's color-over-lifetime alpha by how far the main camera lies along
 * the system's forward axis. AwakeEx caches the emitter's original alpha keys and takes the fade
 * threshold from the curve's last key. Update projects the camera offset onto the forward
 * direction and, only when that distance changes, rebuilds the gradient. Below the threshold the
 * original alphas are scaled by the curve value, and at or beyond it they are restored unchanged.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

public class ParticleFadeHandler_ViewPosition : InitializationBehaviour
{
    [SerializeField, Tooltip("The last keyframe's time will determine the distance threshold at which the particles will fade out.")]
    AnimationCurve viewPositionDistanceAlphaCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(100, 1));

    ParticleSystem particleSystemToHandle;

    GradientAlphaKey[] defaultAlphaKeys;

    Gradient colorOverLifetimeGradientCache = new Gradient();

    private float distanceToFadeParticleSystem;
    private float projectedCameraDistancePreviousFrame;

    protected override IEnumerable AwakeEx()
    {
        projectedCameraDistancePreviousFrame = 0;
        
        particleSystemToHandle = GetComponentInChildren<ParticleSystem>(true);
        
        defaultAlphaKeys = particleSystemToHandle.colorOverLifetime.color.gradient.alphaKeys;
        // Needs at least one key in the curve; with the default curve the threshold is 100.
        distanceToFadeParticleSystem = viewPositionDistanceAlphaCurve.keys[viewPositionDistanceAlphaCurve.length - 1].time;
        
        return base.AwakeEx();
    }
    
    void Update()
    {
        var particleSystemWorldPosition = particleSystemToHandle.transform.TransformPoint(particleSystemToHandle.shape.position);
    
        var dirFromParticleSystemToCamera = Camera.main.transform.position - particleSystemWorldPosition;
        // The distance is signed, so a camera behind the emitter gives a negative value, which the
        // curve lookup later clamps to zero.
        var projectedCameraDistance = Vector3.Dot(particleSystemToHandle.transform.forward, dirFromParticleSystemToCamera);
        
        // Skipping unchanged distances avoids assigning a new gradient every frame.
        if (Mathf.Approximately(projectedCameraDistance, projectedCameraDistancePreviousFrame))
            return;

        var colorOverLifetime = particleSystemToHandle.colorOverLifetime;
        var gradient = FetchAlphaKeysBasedOnDistance(particleSystemToHandle.colorOverLifetime.color.gradient, projectedCameraDistance);
        
        colorOverLifetime.color = gradient;

        projectedCameraDistancePreviousFrame = projectedCameraDistance;
    }

    private ParticleSystem.MinMaxGradient FetchAlphaKeysBasedOnDistance(Gradient gradient, float distance)
    {
        colorOverLifetimeGradientCache.mode = gradient.mode;
        colorOverLifetimeGradientCache.colorKeys = gradient.colorKeys;

        if (distance >= distanceToFadeParticleSystem)
        {
            colorOverLifetimeGradientCache.alphaKeys = defaultAlphaKeys;
        }
        else
        {
            // With the default curve, a distance of 0 or less evaluates to 0, which makes every
            // key fully transparent.
            var intensity = viewPositionDistanceAlphaCurve.Evaluate(Mathf.Max(0, distance));
            
            GradientAlphaKey[] alphaKeys = gradient.alphaKeys;
            for (int i = 0; i < alphaKeys.Length; i++)
            {
                // Scaling from the cached defaults rather than the current alphas keeps repeated
                // fades from compounding. This needs the gradient to have at least as many alpha
                // keys as were cached in AwakeEx.
                alphaKeys[i].alpha = defaultAlphaKeys[i].alpha * intensity;
            }
            colorOverLifetimeGradientCache.alphaKeys = alphaKeys;
        }
        return colorOverLifetimeGradientCache;
    }
}
