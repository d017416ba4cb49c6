#if URP5_0_0_OR_NEWER
#define UNITY_2019_3_OR_NEWER
#define UNITY_2020_1_OR_NEWER
#endif

using System;
using System.Linq;
using System.Reflection;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[ExecuteInEditMode]
public class OverdrawMonitor : SingletonMonoBehaviour<OverdrawMonitor>, IEditorCallbackReceiver
{
    [SerializeField]
    public float _sampleTime = 1f;
    [SerializeField, Range(4, 1024)]
    [CheatGuiDisplayable]
    private int maxVisualizedOverdrawCount = 20;
    [CheatGuiDisplayable]
    private float SampleTime
    {
        get => _sampleTime;
        set
        {
            if (_sampleTime == value)
            {
                return;
            }

            _sampleTime = value;
        }
    }

    private const string ShaderComputeRenderKeyword = "OVERDRAW_RENDERFORCOMPUTESHADER";

    [SerializeField]
    [CheatGuiDisplayable]
    private bool active;
    [SerializeField]
    [CheatGuiDisplayable]
    private bool showOnScreen;
    [SerializeField]
    [CheatGuiDisplayable]
    private bool showGUI;
    [SerializeField]
    private Material overdrawMaterial;
    [SerializeField]
    private Material overdrawMaterialTransparent;
    [SerializeField]
    [CheatGuiDisplayable]
    private bool simulateDepthPriming;

    private Camera overDrawCamera;
    private Camera mainCamera;
    private RenderTexture overdrawTexture;
    private ComputeShader computeShader;

    private const int dataSize = 128 * 128;
    private ComputeBuffer resultBuffer;

    private int[] inputData = new int[dataSize];
    private int[] resultData = new int[dataSize];

    public long TotalShadedFragments { get; private set; }
    public float OverdrawRatio { get; private set; }

    public long IntervalShadedFragments { get; private set; }
    public float IntervalAverageShadedFragments { get; private set; }
    public float IntervalAverageOverdraw { get; private set; }

    private long accumulatedIntervalFragments;
    private float accumulatedIntervalOverdraw;
    private long intervalFrames;
    private float intervalTime;

    public float AccumulatedAverageOverdraw => accumulatedIntervalOverdraw / intervalFrames;

    public float MaxOverdraw { get; private set; }

    private bool initialized;

    private GUIStyle _textStyle;

    private static System.Reflection.FieldInfo URPARendererListField = ReflectionExtensions.GetField(typeof(UniversalRenderPipelineAsset), "m_Renderers", false).field;
    private int mainCamRendererIdx = -1;
    private int overdrawRendererIdx = -1;

    private static FieldInfo OverdrawRendererDataField = ReflectionExtensions.GetField(typeof(OverdrawRenderer), "data", false).field;
    private static FieldInfo OverdrawRendererDataSimulateDepthPrimingField = ReflectionExtensions.GetField(typeof(OverdrawRendererData), "m_SimulateDepthPriming", false).field;
    private bool URPInUse => (QualitySettings.renderPipeline as UniversalRenderPipelineAsset) != null;

    private Camera MainCamera
    {
        get
        {
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
                mainCamRendererIdx = -1;
            }

            if (mainCamera == null)
            {
                mainCamera = UnityEngine.Object.FindObjectsOfType<Camera>(true).FirstOrDefault(x => x.tag == "MainCamera");
                mainCamRendererIdx = -1;
            }

            if (mainCamera == null)
            {
                mainCamRendererIdx = -1;
                return null;
            }

            if (URPInUse && mainCamRendererIdx == -1 && overDrawCamera != null)
            {
                var urpAsset = QualitySettings.renderPipeline as UniversalRenderPipelineAsset;
                var renderers = (ScriptableRenderer[])URPARendererListField.GetValue(urpAsset);
                var mainRenderer = mainCamera.GetUniversalAdditionalCameraData().scriptableRenderer;
                var overDrawRenderer = overDrawCamera.GetUniversalAdditionalCameraData().scriptableRenderer;
                mainCamRendererIdx = renderers.IndexOf(x => x == mainRenderer);
                overdrawRendererIdx = renderers.IndexOf(x => x == overDrawRenderer);

                if (mainRenderer is UniversalRenderer ur)
                {
                    simulateDepthPriming = ur.depthPrimingMode != DepthPrimingMode.Disabled;
                }
            }

            return mainCamera;
        }
    }

    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        if (overDrawCamera == null)
        {
            overDrawCamera = GetComponent<Camera>();
        }

        if (overDrawCamera == null)
        {
            overDrawCamera = gameObject.AddComponent<Camera>();
        }

        if (MainCamera == null)
        {
            return;
        }

        initialized = true;
        overDrawCamera.CopyFrom(MainCamera);

        if (computeShader == null)
        {
            computeShader = Resources.Load<ComputeShader>("DebugOverdrawInt");
        }

        InitializeBuffers();
    }

    public void OnEnable()
    {
        if (URPInUse)
        {
#if UNITY_2019_3_OR_NEWER
            RenderPipelineManager.endCameraRendering -= RenderPipelineManager_endCameraRendering;
            RenderPipelineManager.beginCameraRendering -= RenderPipelineManager_beginCameraRendering;
            RenderPipelineManager.endCameraRendering += RenderPipelineManager_endCameraRendering;
            RenderPipelineManager.beginCameraRendering += RenderPipelineManager_beginCameraRendering;
#endif
        }
    }

    public void OnDisable()
    {
        if (URPInUse)
        {
#if UNITY_2019_3_OR_NEWER
            RenderPipelineManager.endCameraRendering -= RenderPipelineManager_endCameraRendering;
            RenderPipelineManager.beginCameraRendering -= RenderPipelineManager_beginCameraRendering;
#endif
        }
        CleanupBuffers();
        initialized = false;
    }

    private void OnGUI()
    {
        if (showGUI == false)
        {
            return;
        }

        if (_textStyle == null)
        {
            _textStyle = new GUIStyle();
            _textStyle.fontSize = (int)(Screen.height * 0.02f);
            _textStyle.normal.textColor = Color.red;
        }

        float height = Screen.height * 0.03f;
        int width = Screen.width;

        var guiColor = GUI.contentColor;
        GUI.contentColor = Color.red;
        GUI.Label(new Rect(
            Screen.safeArea.xMin,
            Screen.height - Screen.safeArea.yMax,
            width,
            height), "" + IntervalAverageOverdraw.ToString("0.000"), _textStyle);
        GUI.contentColor = guiColor;
    }

    private void InitializeBuffers()
    {
        InitializeRenderTexture(MainCamera);
        RecreateComputeBuffer();

        for (int i = 0; i < inputData.Length; i++)
        {
            inputData[i] = 0;
        }
    }

    private void CleanupBuffers()
    {
        RenderTexture.ReleaseTemporary(overdrawTexture);
        overdrawTexture = null;

        if (overDrawCamera != null)
        {
            overDrawCamera.targetTexture = null;
        }

        if (resultBuffer != null)
        {
            resultBuffer.Release();
            resultBuffer = null;
        }
    }

    private void ResetData()
    {
        accumulatedIntervalOverdraw = 0;
        accumulatedIntervalFragments = 0;
        intervalTime = 0;
        intervalFrames = 0;
        MaxOverdraw = 0f;
    }

    private void ResetState(Camera mainCam)
    {
        ResetData();

        if (overDrawCamera != null)
        {
            overDrawCamera.enabled = false;
        }

        if (mainCam == null)
        {
            return;
        }

        initialized = false;
        CleanupBuffers();
        if (URPInUse)
        {
            mainCam.GetUniversalAdditionalCameraData().SetRenderer(mainCamRendererIdx);
        }
    }

    private void InitializeRenderTexture(Camera main)
    {
        if (overdrawTexture == null || main.pixelWidth != overdrawTexture.width || main.pixelHeight != overdrawTexture.height)
        {
            if (overdrawTexture != null)
            {
                RenderTexture.ReleaseTemporary(overdrawTexture);
            }

            overdrawTexture = RenderTexture.GetTemporary(main.pixelWidth, main.pixelHeight, 24, RenderTextureFormat.RFloat);
            overdrawTexture.enableRandomWrite = true;
            overDrawCamera.targetTexture = overdrawTexture;
        }
    }

    private void RecreateComputeBuffer()
    {
        if (resultBuffer != null)
        {
            return;
        }

        resultBuffer = new ComputeBuffer(resultData.Length, 4);
    }

    public void LateUpdate()
    {
        Initialize();
        var mainCam = MainCamera;
        if (mainCam == null)
        {
            return;
        }

        if (!active)
        {
            if (overDrawCamera.enabled)
            {
                ResetState(mainCam);
            }

            return;
        }

        overDrawCamera.enabled = true;
        overDrawCamera.CopyFrom(mainCam);
        overDrawCamera.clearFlags = CameraClearFlags.Color;
        overDrawCamera.backgroundColor = Color.black;
        overDrawCamera.targetTexture = overdrawTexture;

        transform.position = mainCam.transform.position;
        transform.rotation = mainCam.transform.rotation;

        InitializeRenderTexture(mainCam);

        intervalTime += Time.deltaTime;
        if (intervalTime > _sampleTime)
        {
            IntervalShadedFragments = accumulatedIntervalFragments;
            IntervalAverageShadedFragments = (float)accumulatedIntervalFragments / intervalFrames;
            IntervalAverageOverdraw = accumulatedIntervalOverdraw / intervalFrames;
            intervalTime -= _sampleTime;
            accumulatedIntervalFragments = 0;
            accumulatedIntervalOverdraw = 0;
            intervalFrames = 0;
        }

        if (showOnScreen)
        {
            if (overdrawMaterial != null)
            {
                overdrawMaterial.SetFloat("_MaxOverdrawDepth", maxVisualizedOverdrawCount);
            }

            if (overdrawMaterialTransparent != null)
            {
                overdrawMaterialTransparent.SetFloat("_MaxOverdrawDepth", maxVisualizedOverdrawCount);
            }
        }

        if (URPInUse)
        {
            var ucd = overDrawCamera.GetUniversalAdditionalCameraData();
            if (ucd.scriptableRenderer is OverdrawRenderer)
            {
                mainCam.GetUniversalAdditionalCameraData().SetRenderer(showOnScreen ? overdrawRendererIdx : mainCamRendererIdx);
            }

            if (ucd.scriptableRenderer is OverdrawRenderer orr)
            {
                var orrData = (OverdrawRendererData)OverdrawRendererDataField.GetValue(orr);
                if (orrData != null)
                {
                    OverdrawRendererDataSimulateDepthPrimingField.SetValue(orrData, simulateDepthPriming);
                }
            }
        }
    }

#if UNITY_2019_3_OR_NEWER

    private void RenderPipelineManager_beginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (camera != overDrawCamera || !camera.enabled)
        {
            return;
        }

        Shader.EnableKeyword(ShaderComputeRenderKeyword);
    }
    private void RenderPipelineManager_endCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (camera != overDrawCamera || !camera.enabled)
        {
            return;
        }

        Shader.DisableKeyword(ShaderComputeRenderKeyword);

        if (computeShader == null)
        {
            active = false;
            CSDebug.LogError("ComputeShader is null");
            return;
        }

        int kernelHandle = computeShader.FindKernel("CSMain");

        RecreateComputeBuffer();
        resultBuffer.SetData(inputData);

        computeShader.SetTexture(kernelHandle, "Overdraw", overdrawTexture);
        computeShader.SetBuffer(kernelHandle, "Output", resultBuffer);

        int threadGroupsX = overdrawTexture.width / 32;
        int threadGroupsY = overdrawTexture.height / 32;
        computeShader.Dispatch(kernelHandle, threadGroupsX, threadGroupsY, 1);

        resultBuffer.GetData(resultData);
        TotalShadedFragments = 0;
        for (int i = 0; i < resultData.Length; i++)
        {
            TotalShadedFragments += resultData[i];
        }

        OverdrawRatio = (float)TotalShadedFragments / (threadGroupsX * 32 * threadGroupsY * 32);

        accumulatedIntervalFragments += TotalShadedFragments;
        accumulatedIntervalOverdraw += OverdrawRatio;
        intervalFrames += 1;
        if (OverdrawRatio > MaxOverdraw)
        {
            MaxOverdraw = OverdrawRatio;
        }
    }
#endif

    public void InitializeEditMode()
    {

    }

    public void DeInitializeEditMode()
    {
        ResetState(MainCamera);
    }
}
