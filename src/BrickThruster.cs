/*
 * Drives a rigidbody from a child thruster every physics step: the first step that finds the body
 * records the thruster's own position, then pushes along the local direction until the thruster
 * has travelled stoppingDistance from that point.
 */
using UnityEngine;

/// <summary>
/// Pushes the parent body until it has moved stoppingDistance, then holds it still every step.
/// </summary>
public class BrickThruster : MonoBehaviour
{
    [SerializeField]
    private Vector3 direction;
    [SerializeField]
    private float force;

    [SerializeField]
    private bool applyForcePerMass;

    [SerializeField]
    private bool addForceAtPosition;

    [SerializeField]
    private bool setAngularDrag;

    [SerializeField]
    private float angularDrag;

    [SerializeField]
    private float stoppingDistance;

    private Rigidbody parentRigidbody;

    private Vector3 startPosition;
    private Vector3 endPosition;

    void FixedUpdate()
    {
        if (parentRigidbody == null)
        {
            // The search runs only when the thruster sits at least two levels deep; otherwise it
            // repeats every step and finds no body.
            if (transform.parent != null && transform.parent.parent != null)
                parentRigidbody = transform.GetComponentInParent<Rigidbody>();

            if (parentRigidbody != null)
            {
                if (setAngularDrag)
                    parentRigidbody.angularDrag = angularDrag;

                startPosition = transform.position;
            }
        }

        if (parentRigidbody == null)
            return;

        if ((transform.position - startPosition).magnitude < stoppingDistance)
        {
            // Scaling by mass gives the same acceleration on any body; e.g. force 5 on mass 2
            // applies 10.
            float calcForce = applyForcePerMass ? force * parentRigidbody.mass : force;

            // Applied at the thruster's position, the push can also spin the body.
            if (addForceAtPosition)
                parentRigidbody.AddForceAtPosition(transform.TransformDirection(this.direction.normalized) * calcForce, transform.position);
            else
                parentRigidbody.AddForce(transform.TransformDirection(this.direction.normalized) * calcForce);

        }
        else
        {
            // Zeroed every physics step past the distance, so the body stays frozen where it
            // stopped.
            parentRigidbody.velocity = Vector3.zero;
            parentRigidbody.angularVelocity = Vector3.zero;
        }
    }
}
