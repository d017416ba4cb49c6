/*
 * Each LateUpdate removes roll from the parent camera by rebuilding its rotation from its forward
 * vector and world up; execution order 32000 places it after scripts with lower order values.
 */
using UnityEngine;

[DefaultExecutionOrder(32000)]
public class ResetCameraDutch : MonoBehaviour
{
    private Camera camera;

    private void LateUpdate()
    {
        if(camera == null)
        {
            // Looked up on first use and again on each frame while still missing.
            camera = GetComponentInParent<Camera>();
        }
        if(camera == null)
        {
            return;
        }

        var t = camera.transform;
        t.rotation = Quaternion.LookRotation(t.forward, Vector3.up);
    }
}
