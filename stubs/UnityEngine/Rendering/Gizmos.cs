// Stand-in for UnityEngine.Gizmos: the editor's scene-view debug drawing. Holds its matrix; draws nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
