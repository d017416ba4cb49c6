using UnityEngine;

/// <summary>
/// Keeps the world rotation this object had when enabled, whatever its parents do.
/// </summary>
public class CounterRotate : MonoBehaviour
{
    private Quaternion worldRotation;

    private void OnEnable()
    {
        worldRotation = transform.rotation;
    }

    public void LateUpdate()
    {
        transform.rotation = worldRotation;
    }
}
