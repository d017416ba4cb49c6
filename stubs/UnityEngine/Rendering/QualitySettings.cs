// Stand-in for UnityEngine.QualitySettings, Graphics, ShaderVariantCollection and UnityEngine.Rendering.RenderPipelineAsset: settings held, draw calls recorded, nothing rendered.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
        /// <summary>Called when the asset becomes the pipeline in use.</summary>
        internal virtual void InternalCreatePipeline()
        {
        }
    }
}

namespace UnityEngine
{
    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1
    }

    public static class QualitySettings
    {
        /// <summary>Unity's default quality levels.</summary>
        private static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static readonly RenderPipelineAsset[] s_LevelPipelines = new RenderPipelineAsset[s_Names.Length];
        private static int s_Level = s_Names.Length - 1;

        public static string[] names => (string[])s_Names.Clone();
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;

        /// <summary>The current level's pipeline; setting it overrides the level's own and puts it in use.</summary>
        public static RenderPipelineAsset renderPipeline
        {
            get { return s_LevelPipelines[s_Level]; }
            set
            {
                s_LevelPipelines[s_Level] = value;
                if (value != null)
                    value.InternalCreatePipeline();
            }
        }

        public static int GetQualityLevel() => s_Level;

        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index) => s_LevelPipelines[index];
    }

    public static class Graphics
    {
        /// <summary>The stand-in's own record of one DrawMesh call.</summary>
        public struct DrawMeshCall
        {
            public Mesh mesh;
            public Matrix4x4 matrix;
            public Material material;
            public int layer;
            public Camera camera;
            public int submeshIndex;
        }

        /// <summary>The stand-in's own record of the DrawMesh calls made, for tests; the host may clear it.</summary>
        public static readonly List<DrawMeshCall> drawMeshCalls = new List<DrawMeshCall>();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true)
        {
            drawMeshCalls.Add(new DrawMeshCall { mesh = mesh, matrix = matrix, material = material, layer = layer, camera = camera, submeshIndex = submeshIndex });
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera = null, int submeshIndex = 0)
        {
            DrawMesh(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer, camera, submeshIndex);
        }
    }
}

namespace UnityEngine
{
    /// <summary>Shader variants to prewarm; nothing to compile in the stand-in, so warming up only marks it warm.</summary>
    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }

        public void WarmUp()
        {
            isWarmedUp = true;
        }

        public void Clear()
        {
            isWarmedUp = false;
        }
    }
}
