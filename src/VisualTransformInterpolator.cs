/*
 * Makes a visual transform trail a reference transform smoothly. Each LateUpdate computes the
 * target pose: the reference position plus the stored offset, and the reference yaw plus the
 * stored yaw offset. It then moves the visual toward that pose, with per-second limits on position
 * and yaw. When the target turns and moves in the same frame, the visual is rotated about the
 * centre of the arc between the last and current target positions. lastConcretePosition and
 * lastConcreteRotationY hold the target from the previous frame; enabling, disabling and
 * SkipTranformInterpolation resync them to the visual's current pose.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using Math = System.Math;

public class VisualTransformInterpolator : InitializationBehaviour
{
    /// <summary>
    /// If no reference is assigned, the parent is used; if no visual is assigned, this object's own
    /// transform is used.
    /// </summary>
    public Transform ReferenceTransform => _referenceTransform == null ? transform.parent : _referenceTransform;
    public Transform VisualTransform => _visualTransform == null ? transform : _visualTransform;

    /// <summary>
    /// Units per second on X and Z. Y is scaled each frame by yOffsetMagnitudeMultiplier, evaluated
    /// at the current vertical gap.
    /// </summary>
    [SerializeField] private Vector3 maxPositionDeltaPerSec = new Vector3(1000, 500, 1000);
    [SerializeField] private AnimationCurve yOffsetMagnitudeMultiplier = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    
    [SerializeField] private Transform _referenceTransform;
    [SerializeField] private Transform _visualTransform;
    [SerializeField] private float maxRotationDeltaPerSec = 1080;
    [SerializeField] private bool respectInitialOffset = true;
    [SerializeField] private bool resetOnDisable = true;
    [SerializeField, Tooltip("When visualTransform gets moved from outside is this moved along? (Same parent or hierarchy?) this is always true when visualTransform is child of ReferenceTransform")] private bool movedAlongWithVisual = true;
    [SerializeField, Tooltip("When distance between 2 frames is greater than this the visualTransform will just snap")] private float maxDistanceBeforeSnap = 1000f;
    
    private Vector3 initialVisualPositionOffset_LS;
    private float initialVisualRotationOffsetY_LS;
    
    // These don't need to be serialized as they dont' matter after closing Unity
    private Vector3 lastConcretePosition;
    private float lastConcreteRotationY;
    private Vector3 rotationPivot_LS;

    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();
        if (respectInitialOffset)
        {
            // The offset is stored in the reference's local frame. ResetTransform applies it with
            // the full reference rotation, while LateUpdate uses only the reference's yaw. With
            // respectInitialOffset off, both offsets stay zero.
            initialVisualPositionOffset_LS = Quaternion.Inverse(ReferenceTransform.rotation) * (VisualTransform.position - ReferenceTransform.position);
            initialVisualRotationOffsetY_LS = VisualTransform.GetConsistentWorldYAngle() - ReferenceTransform.GetConsistentWorldYAngle();
        }
    }
    
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // With resetOnDisable, the visual snaps to its target before the last pose is recorded, so
        // the component starts with nothing to interpolate.
        if (resetOnDisable)
        {
            ResetTransform();
        }

        lastConcretePosition = VisualTransform.position;
        lastConcreteRotationY = VisualTransform.GetConsistentWorldYAngle();
    }
    
    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        if (resetOnDisable)
        {
            ResetTransform();
        }
        lastConcretePosition = VisualTransform.position;
        lastConcreteRotationY = VisualTransform.GetConsistentWorldYAngle();
    }

    private void ResetTransform()
    {
        VisualTransform.position = ReferenceTransform.position + ReferenceTransform.rotation * initialVisualPositionOffset_LS;
        VisualTransform.rotation = ReferenceTransform.rotation * Quaternion.AngleAxis(initialVisualRotationOffsetY_LS, Vector3.up);
    }

    public void SkipTranformInterpolation()
    {
        ResetTransform();
        
        lastConcretePosition = VisualTransform.position;
        lastConcreteRotationY = VisualTransform.GetConsistentWorldYAngle();
    }

    private void LateUpdate()
    {
        if (!this.IsInitialized())
        {
            return;
        }
        
        // Only OR-ed here, so once the flag is true it stays true.
        movedAlongWithVisual |= VisualTransform.IsChildOf(ReferenceTransform);
        
        // Actual rotation of the vehicle which is interpolated
        var concreteRotateY = ReferenceTransform.GetConsistentWorldYAngle() + initialVisualRotationOffsetY_LS;
        // For example, a reference at the origin with yaw 90 and offset (0,0,2) gives a
        // concretePosition of (2,0,0).
        var concretePosition = ReferenceTransform.position + Quaternion.AngleAxis(ReferenceTransform.GetConsistentWorldYAngle(), Vector3.up) * initialVisualPositionOffset_LS;

        var lastRotationY = VisualTransform.GetConsistentWorldYAngle();

        if (concreteRotateY != lastConcreteRotationY)
        {
            if (movedAlongWithVisual)
            {
                // A child visual has already turned with the reference, and subtracting the
                // target's turn recovers its earlier yaw. For example, a visual at 30 whose target
                // goes from 30 to 40 reads 40 and is set back to 30.
                lastRotationY -= concreteRotateY - lastConcreteRotationY;
            }

            var lastConcreteWorldForward = Quaternion.AngleAxis(lastConcreteRotationY, Vector3.up) * Vector3.forward;
            // The rotation we did relative to our starting point
            var diffAngleToLastConcreteRotation = Vector3.SignedAngle(ReferenceTransform.forward, lastConcreteWorldForward, Vector3.up);

            // With no movement, the pivot is the reference's origin. Unity's Vector3 equality is
            // approximate, so tiny moves count as none.
            if (concretePosition - lastConcretePosition == Vector3.zero)
            {
                rotationPivot_LS = Vector3.zero;
            }
            else
            {
                var turningRight = diffAngleToLastConcreteRotation < 0;
                var angle = Math.Abs(diffAngleToLastConcreteRotation) / 2;

                var xzDistance = concretePosition - lastConcretePosition;
                var xzDistancePerpendicular = (Quaternion.AngleAxis(90, Vector3.up) * xzDistance).normalized;

                var turnCenter = lastConcretePosition + xzDistance / 2;
                // The arc centre lies on the chord's perpendicular bisector, at half the chord
                // times tan(90° − turn/2). For a 90° turn with chord 2.83, that is 1.41 × tan 45°
                // = 1.41, and both chord ends are then 2 from it, which is the arc radius.
                var turnOffset = xzDistance.magnitude / 2 * Mathf.Tan((90 - angle) * Mathf.Deg2Rad);

                var calcPivotPoint1 = turnCenter + xzDistancePerpendicular * turnOffset;
                var calcPivotPoint2 = turnCenter - xzDistancePerpendicular * turnOffset;

                // This sign shows which side of the motion the first candidate lies on. Comparing
                // it with the turn direction picks the centre the target actually turned around.
                var ourCrossY1 = Mathf.Sign(Vector3.Cross(concretePosition - calcPivotPoint1, lastConcretePosition - calcPivotPoint1).y) > 0;

                var correctPivotPoint = ourCrossY1 == turningRight ? calcPivotPoint2 : calcPivotPoint1;
                rotationPivot_LS = ReferenceTransform.InverseTransformPoint(correctPivotPoint);
            }

            lastConcreteRotationY = concreteRotateY;
        }

        var pivotPoint = VisualTransform.position;
        
        var positionChanged = concretePosition != lastConcretePosition;
        
        // Yaw gaps up to 0.01° count as settled.
        var rotationChanged = Math.Abs(lastRotationY - concreteRotateY) > 0.01f;
        
        if (positionChanged)
        {
            // A jump larger than maxDistanceBeforeSnap snaps through ResetTransform and skips the
            // yaw step for this frame.
            if (Vector3.Distance(lastConcretePosition, concretePosition) > maxDistanceBeforeSnap)
            {
                ResetTransform();
                pivotPoint = VisualTransform.position;
                rotationChanged = false;
            }
            else if (movedAlongWithVisual)
            {
                // This undoes the reference's move that a following visual has already taken, so
                // it starts from where it was. For example, a target move of 5 on X puts
                // pivotPoint back by 5.
                pivotPoint -= concretePosition - lastConcretePosition;
            }

            lastConcretePosition = concretePosition;
        }
        
        if (rotationChanged)
        {
            // At 1080°/s and 60 fps the step is 18°. RotateAround turns by the gap between that
            // step and the current Euler Y, so an adjusted yaw of 30, an actual yaw of 60 and a
            // target of 60 give −12°, and the visual lags behind.
            var newRotateY = Mathf.MoveTowardsAngle(lastRotationY, concreteRotateY, maxRotationDeltaPerSec * Time.deltaTime);
            
            var pivotPointWorld = ReferenceTransform.TransformPoint(rotationPivot_LS);
            VisualTransform.RotateAround(pivotPointWorld, Vector3.up, newRotateY - VisualTransform.eulerAngles.y);
        }
        else
        {
            // The net effect is a turn of (target yaw − current yaw) about the visual's own up
            // axis. This sets the yaw exactly when the visual is upright.
            VisualTransform.rotation = VisualTransform.rotation
                                     * Quaternion.AngleAxis(-VisualTransform.GetConsistentWorldYAngle(), Vector3.up)
                                     * Quaternion.AngleAxis(concreteRotateY, Vector3.up);
            
            if (pivotPoint != concretePosition)
            {
                // With the default curve and a Y limit of 500, a vertical gap of 0.5 allows 250
                // per second, and the step shrinks as the gap closes.
                var yOffsetMagnitude = maxPositionDeltaPerSec.y * yOffsetMagnitudeMultiplier.Evaluate(Mathf.Abs(concretePosition.y - pivotPoint.y));
                VisualTransform.position = new Vector3(Mathf.MoveTowards(pivotPoint.x, concretePosition.x, maxPositionDeltaPerSec.x * Time.deltaTime),
                                                       Mathf.MoveTowards(pivotPoint.y, concretePosition.y, yOffsetMagnitude * Time.deltaTime),
                                                       Mathf.MoveTowards(pivotPoint.z, concretePosition.z, maxPositionDeltaPerSec.z * Time.deltaTime));
            }
        }
    }
}
