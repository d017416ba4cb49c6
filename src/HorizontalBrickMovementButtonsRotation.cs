/*
 * Each LateUpdate, this turns the object to follow the main camera's rotation. The camera
 * quaternion is split into one angle per axis, and each angle is scaled by multiply, shifted by
 * offset and clamped between minRotation and maxRotation before being written as local Euler
 * angles. ExecuteAlways makes this run in edit mode too, and DeInitializeEditMode sets the local
 * rotation back to identity. ClampRotation applies the same mapping but returns a quaternion.
 */
using UnityEngine;
using ZALVETIA.Essentials;

[ExecuteAlways]
public class HorizontalBrickMovementButtonsRotation : MonoBehaviour, IEditorCallbackReceiver
{
    [SerializeField] private Vector3 offset = Vector3.zero;
    [SerializeField] private Vector3 multiply = Vector3.one;

    [SerializeField]
    private Vector3 minRotation;
    [SerializeField]
    private Vector3 maxRotation;

    private Camera mainCamera;

    private void Awake()
    {
        // Camera.main is read only once here. If it is null, because none was found or the camera
        // was later destroyed, LateUpdate returns without touching the transform.
        mainCamera = Camera.main;
    }

    private void LateUpdate()
    {
        var camera = mainCamera;
        if (camera == null)
        {
            return;
        }

        // Dividing by w turns each component into tan(angle/2) for its axis. For a 90° turn about
        // X, x = w ≈ 0.707, so x/w = 1, atan gives 45°, and doubling gives 90°.
        var q = camera.transform.rotation;
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1.0f;

        var angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan(q.x);
        var angleY = 2.0f * Mathf.Rad2Deg * Mathf.Atan(q.y);
        var angleZ = 2.0f * Mathf.Rad2Deg * Mathf.Atan(q.z);

        transform.localEulerAngles = new Vector3(Mathf.Clamp(angleX * multiply.x + offset.x, minRotation.x, maxRotation.x),
                                                 Mathf.Clamp(angleY * multiply.y + offset.y, minRotation.y, maxRotation.y),
                                                 Mathf.Clamp(angleZ * multiply.z + offset.z, minRotation.z, maxRotation.z));
    }
    
    public static Quaternion ClampRotation(Quaternion q, Vector3 offset, Vector3 minBounds, Vector3 maxBounds, Vector3 multiply)
    {
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1.0f;

        
        var angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan (q.x) * multiply.x + offset.x;
        angleX = Mathf.Clamp (angleX, minBounds.x, maxBounds.x);
        // Taking tan of half the clamped angle reverses the atan step. The quaternion that comes
        // back keeps w = 1 and is not renormalized.
        q.x = Mathf.Tan (0.5f * Mathf.Deg2Rad * angleX);
		
        var angleY = 2.0f * Mathf.Rad2Deg * Mathf.Atan (q.y) * multiply.y + offset.y;
        angleY = Mathf.Clamp (angleY, minBounds.y, maxBounds.y);		
        q.y = Mathf.Tan (0.5f * Mathf.Deg2Rad * angleY);
		
        var angleZ = 2.0f * Mathf.Rad2Deg * Mathf.Atan (q.z) * multiply.z + offset.z;
        angleZ = Mathf.Clamp (angleZ, minBounds.z, maxBounds.z);
        q.z = Mathf.Tan (0.5f * Mathf.Deg2Rad * angleZ);

        return q;
    }

    public void InitializeEditMode()
    {
    }

    public void DeInitializeEditMode()
    {
        transform.localRotation = Quaternion.identity;
    }
}
