/*
 * Caches the Camera on this GameObject and its URP additional camera data during initialization,
 * and keeps this component in the shared registry only while it is enabled, so code that walks or
 * listens to that registry can reach each active camera's settings.
 */
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CameraSMAAOptionRegistrar : InitializationBehaviour
{
    private Camera cam;
    private UniversalAdditionalCameraData camData;
    public Camera Cam { get { return cam; } }
    public UniversalAdditionalCameraData CamData { get { return camData; } }

    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();
        cam = GetComponent<Camera>();
        camData = cam.GetUniversalAdditionalCameraData();
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        Registry<CameraSMAAOptionRegistrar>.AddDistinct(this);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        Registry<CameraSMAAOptionRegistrar>.Remove(this);
    }
}
