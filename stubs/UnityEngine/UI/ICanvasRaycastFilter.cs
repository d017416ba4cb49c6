// Stands in for UnityEngine.ICanvasRaycastFilter: a UI element that decides whether a screen point
// hits it.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
