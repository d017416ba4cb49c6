// Stand-in for the Universal Render Pipeline package (UnityEngine.Rendering.Universal): the pipeline
// asset with its list of renderer data and the renderers made from them, the renderer types, and the
// per-camera data choosing a renderer by index. Nothing renders.
using System.Linq;

namespace UnityEngine.Rendering.Universal
{
    public enum DepthPrimingMode
    {
        Disabled = 0,
        Auto = 1,
        Forced = 2
    }

    public abstract class ScriptableRenderer
    {
        protected ScriptableRenderer(ScriptableRendererData data)
        {
        }
    }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        protected abstract ScriptableRenderer Create();

        internal ScriptableRenderer InternalCreateRenderer() => Create();
    }

    public sealed class UniversalRendererData : ScriptableRendererData
    {
        [SerializeField] private DepthPrimingMode m_DepthPrimingMode = DepthPrimingMode.Disabled;

        public DepthPrimingMode depthPrimingMode { get => m_DepthPrimingMode; set => m_DepthPrimingMode = value; }

        protected override ScriptableRenderer Create() => new UniversalRenderer(this);
    }

    public sealed class UniversalRenderer : ScriptableRenderer
    {
        public UniversalRenderer(UniversalRendererData data) : base(data)
        {
            depthPrimingMode = data.depthPrimingMode;
        }

        public DepthPrimingMode depthPrimingMode { get; set; }
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] private ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];
        [SerializeField] private int m_DefaultRendererIndex;
        private ScriptableRenderer[] m_Renderers;

        /// <summary>An asset using the given renderer data (a UniversalRendererData if none).</summary>
        public static UniversalRenderPipelineAsset Create(params ScriptableRendererData[] rendererData)
        {
            var asset = CreateInstance<UniversalRenderPipelineAsset>();
            asset.m_RendererDataList = rendererData == null || rendererData.Length == 0 ? new ScriptableRendererData[] { CreateInstance<UniversalRendererData>() } : rendererData;
            return asset;
        }

        /// <summary>A renderer from each renderer data of the list (none for an empty entry), as Unity makes them when the
        /// asset becomes the pipeline in use; QualityLevelOptionHandler calls it by reflection after replacing the list.</summary>
        private void CreateRenderers()
        {
            m_Renderers = m_RendererDataList.Select(d => d != null ? d.InternalCreateRenderer() : null).ToArray();
        }

        internal override void InternalCreatePipeline() => CreateRenderers();

        public ScriptableRenderer scriptableRenderer => GetRenderer(m_DefaultRendererIndex);

        [SerializeField] private float m_RenderScale = 1f;
        [SerializeField] private int m_MSAA = 1;

        /// <summary>Clamped to 0.1-2, as Unity does.</summary>
        public float renderScale { get => m_RenderScale; set => m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }

        /// <summary>1 (off), 2, 4 or 8 samples.</summary>
        public int msaaSampleCount { get => m_MSAA; set => m_MSAA = value; }

        /// <summary>-1 or an index out of range gives the default renderer; the renderers are made at the first call.</summary>
        public ScriptableRenderer GetRenderer(int index)
        {
            if (m_Renderers == null || m_Renderers.Length != m_RendererDataList.Length)
                CreateRenderers();
            if (index < 0 || index >= m_Renderers.Length)
                index = m_DefaultRendererIndex;
            return index < m_Renderers.Length ? m_Renderers[index] : null;
        }
    }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private int m_RendererIndex = -1;

        /// <summary>The renderer at this camera's index in the active pipeline asset.</summary>
        public ScriptableRenderer scriptableRenderer => (QualitySettings.renderPipeline as UniversalRenderPipelineAsset)?.GetRenderer(m_RendererIndex);

        public void SetRenderer(int index) => m_RendererIndex = index;

        public AntialiasingMode antialiasing { get; set; }

        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added if it has none.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
