/*
 * Spins the object each LateUpdate around axis at maxAnglePerSecond degrees per second, scaled by
 * frame time; with localAxis the axis is first converted to world space.
 */
using UnityEngine;

public class RotateAroundAxis : MonoBehaviour
{
    [SerializeField]
    private float maxAnglePerSecond = 30;

    [SerializeField]
    private Vector3 axis = Vector3.forward;

    [SerializeField]
    private bool localAxis = true;

    private void LateUpdate()
    {
        var t_axis = this.localAxis ? this.transform.TransformDirection(this.axis) : this.axis;

        // Left-multiplying applies the turn in world space, e.g. 30 degrees per second over 0.02 s
        // gives 0.6 degrees.
        this.transform.rotation = Quaternion.AngleAxis(this.maxAnglePerSecond * Time.deltaTime, t_axis) * this.transform.rotation;
    }
}
