/*
 * Lifts a rigidbody from the averaged position of all lift transforms registered with it, and
 * steadies the body once it reaches hover height. Propellers hand over their tuning through
 * SetValues and add each lift point with AddLiftTransform. Each addition recomputes the lift
 * point, sums the force up to a cap and resets the hover state. FixedUpdate pushes along a mix of
 * local and world up: below hoverHeight with the summed force, above it with a fixed multiplier,
 * after deciding once whether the body is upright enough to lock its rotation.
 */
using UnityEngine;
using System.Collections.Generic;

public class BrickDroneLifter : MonoBehaviour
{
    public float minCenterOfMassDeviation;
    public float maxCenterOfMassDeviation;

    public float minAngularDrag;
    public float maxAngularDrag;

    public float antiGravityForce;
    /// <summary>
    /// -1 means no values have been set yet; BrickDronePropeller calls SetValues only while
    /// hoverHeight is below 0, so the first propeller's settings apply.
    /// </summary>
    public float hoverHeight = -1;
    public Rigidbody rigidbody;

    private List<Transform> liftTransforms;
    private float deviationFactor;
    private Vector3 forceDirection;
    private Vector3 liftPosition;
    private bool enteredHoverHeight;
    private bool isStable;
    private float maxStabilityAngle = 15;

    public void SetValues(float minCenterOfMassDeviation, float maxCenterOfMassDeviation, float minAngularDrag, float maxAngularDrag, float hoverHeight)
    {
        this.minCenterOfMassDeviation = minCenterOfMassDeviation;
        this.maxCenterOfMassDeviation = maxCenterOfMassDeviation;
        this.minAngularDrag = minAngularDrag;
        this.maxAngularDrag = maxAngularDrag;
        this.hoverHeight = hoverHeight;
    }

    public void AddLiftTransform(Transform liftTransform, float antiGravityForce, float maxAntiGravityForce)
    {
        if (liftTransforms == null)
        {
            liftTransforms = new List<Transform>();
        }

        liftTransforms.Add(liftTransform);

        Vector3 liftPos = Vector3.zero;
        for (int i = 0; i < liftTransforms.Count; i++)
        {
            liftPos += liftTransforms[i].position;
        }
        liftPos = liftPos / liftTransforms.Count;

        // Adds each transform's force but stops at maxAntiGravityForce; three calls adding 4 with
        // a cap of 10 give 4, 8, then 10.
        this.antiGravityForce = Mathf.Min(maxAntiGravityForce, this.antiGravityForce + antiGravityForce);

        if (rigidbody != null)
        {
            // Skipped when no body is assigned, in which case the lift point and the hover flags
            // keep their previous values.
            Vector3 centeroffset = (liftPos - rigidbody.worldCenterOfMass);
            centeroffset.y = 0;

            deviationFactor = Mathf.InverseLerp(minCenterOfMassDeviation, maxCenterOfMassDeviation, centeroffset.magnitude);

            float angularDrag = Mathf.Lerp(minAngularDrag, maxAngularDrag, deviationFactor);

            rigidbody.angularDrag = angularDrag;
            liftPosition = liftPos;
            // Clearing both flags makes the next step at or above hover height check the tilt
            // again for the new lift layout.
            enteredHoverHeight = false;
            isStable = false;
        }

    }

    void FixedUpdate ()
    {
		if (rigidbody == null || liftTransforms == null)
        {
            return;
        }

        forceDirection = (transform.up * deviationFactor * 0.5f 
            + Vector3.up * (1 - deviationFactor * 0.5f)).normalized;

        if (rigidbody.worldCenterOfMass.y < hoverHeight)
        {
            rigidbody.AddForceAtPosition(forceDirection * rigidbody.mass * antiGravityForce, liftPosition);
        }
        else
        {
            if (!enteredHoverHeight)
            {
                // The decision is made once per arrival. Within 15 degrees of upright, the body
                // gets huge angular drag and its spin is zeroed each step. Otherwise angular drag
                // drops to 0 and the body may rotate.
                if (Vector3.Angle(rigidbody.transform.up, Vector3.up) > maxStabilityAngle)
                {
                    rigidbody.angularDrag = 0;
                    isStable = false;
                }
                else
                {
                    isStable = true;
                    rigidbody.angularDrag = 100000;
                }
                enteredHoverHeight = true;
            }

            if (isStable)
            {
                rigidbody.angularVelocity = Vector3.zero;
            }
            else
            {
                // A tilted body is pushed along a fixed mix of half its up axis and full world up,
                // whatever deviationFactor is; its angular drag is only lowered, by 5 per second,
                // while it is still positive.
                forceDirection = (transform.up * 0.5f
                                 + Vector3.up).normalized;

                if (rigidbody.angularDrag > 0)
                {
                    rigidbody.angularDrag -= Time.fixedDeltaTime * 5f;
                }
            }

            rigidbody.AddForceAtPosition(forceDirection * rigidbody.mass * 900, liftPosition);

            // Downward speed is capped at 10 units per second while at or above hover height.
            Vector3 velocity = rigidbody.velocity;
            velocity.y = Mathf.Max(velocity.y, -10);
            rigidbody.velocity = velocity;
        }
    }
}
