// Stands in for UnityEngine.Rendering.ScriptableCullingParameters: what a render pipeline culls with.
// It holds the view-projection matrix; nothing is culled.
namespace UnityEngine.Rendering
{
    public struct ScriptableCullingParameters
    {
        public Matrix4x4 cullingMatrix { get; set; }
    }
}
