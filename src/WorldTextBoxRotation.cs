using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

public class WorldTextBoxRotation : InitializationBehaviour
{
    /// <summary>
    /// The two directions come out of rotations with float rounding, so a point of interest
    /// facing the camera gives a dot product near zero, not exactly zero.
    /// </summary>
    private const float IntoCamDotTolerance = 0.0001f;

    [SerializeField]
    private Vector3 rotationWhenLookingIntoCam;
    [SerializeField]
    private Vector3 rotationWhenLookingLeft;
    [SerializeField]
    private Vector3 rotationWhenLookingRight;

    [Injected]
    PointOfInterest pointOfInterest;

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        pointOfInterest = GetComponentInParent<PointOfInterest>();

        UpdateRotation();
    }

    private void UpdateRotation()
    {
        var poiDirection = pointOfInterest.transform.forward.XZ().normalized;
        var camDirection = Camera.main.transform.right.XZ().normalized;
        var dot = Vector2.Dot(poiDirection, camDirection);

        if (Mathf.Abs(dot) < IntoCamDotTolerance)
        {
            transform.localEulerAngles = rotationWhenLookingIntoCam;
            return;
        }

        if (dot > 0)
        {
            transform.localEulerAngles = rotationWhenLookingRight;
            return;
        }

        transform.localEulerAngles = rotationWhenLookingLeft;
    }
}
