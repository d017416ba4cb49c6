// Stand-in for UnityEngine.Rendering.RenderPipelineManager and ScriptableRenderContext: the camera
// rendering events are held; nothing renders, so the stand-in never raises them.
using System;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
    }
}
