/// <summary>
/// An empty component whose ExecuteAlways attribute lets it run in edit mode as well as play mode.
/// </summary>
[UnityEngine.ExecuteAlways]
public class ColliderGizmo : UnityEngine.MonoBehaviour {
}
