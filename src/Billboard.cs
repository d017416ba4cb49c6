using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// Runs last in the frame and also in the editor, so it faces the camera after everything else has
/// moved.
/// </summary>
[ExecuteAlways]
[DefaultExecutionOrder(32000)]
public class Billboard : MonoBehaviour
{
    [SerializeField]
    private bool useEditorSceneCam = true;

    [SerializeField]
    private bool x = true;

    [SerializeField]
    private bool y = true;

    private Camera camera;
    private Vector3 initialForward;

    private void OnEnable()
    {
        initialForward = transform.forward;
    }

    private void OnDisable()
    {
        // Restores the facing it had on enable so editor scenes are not left rotated.
        transform.forward = initialForward;
    }

    private void LateUpdate()
    {
        if (camera == null)
        {
            camera = Camera.main;
#if UNITY_EDITOR
            if (camera == null && useEditorSceneCam && UnityEditor.SceneView.lastActiveSceneView != null)
            {
                camera = UnityEditor.SceneView.lastActiveSceneView.camera;
            }
#endif
        }

        if (camera == null)
        {
            return;
        }


        transform.LookAt(camera.transform);

        if (x && y)
        {
            return;
        }

        // Zeroes the disabled axis components of the look direction, e.g. with y off the x
        // component becomes 0.
        transform.forward = new Vector3(y ? transform.forward.x : 0, x ? transform.forward.y : 0, transform.forward.z);
    }
}
