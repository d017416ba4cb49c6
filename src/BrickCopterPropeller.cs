/*
 * Keeps a parent rigidbody hovering by pushing on it every consistent step from this propeller's
 * position. OnEnableEx registers the component with the consistent stepper and OnDisableEx removes
 * it; while registered, the stepper runs UpdatePropeller through UpdateConsistent. The first step
 * that finds a Rigidbody among the parents uses the horizontal distance from the propeller to the
 * body's center of mass to set deviationFactor and the body's angular drag. Both values then stay
 * fixed. Below hoverHeight the push scales with antiGravityForce; at or above it a fixed
 * multiplier is used and the fall speed is capped.
 */
using System;
using UnityEngine;
using ZALVETIA.Essentials;

public class BrickCopterPropeller : InitializationBehaviour, ZALVETIA.GameSDK.IConsistentService
{
    [SerializeField]
    private float minCenterOfMassDeviation;
    [SerializeField]
    private float maxCenterOfMassDeviation;

    [SerializeField]
    private float minAngularDrag;
    [SerializeField]
    private float maxAngularDrag;

    [SerializeField]
    private float antiGravityForce;

    [SerializeField]
    private float hoverHeight;

    private Rigidbody parentRigidbody;
    private float deviationFactor;
    private Vector3 forceDirection;
    public int Order
    {
        get
        {
            return 23;
        }
    }

    /// <summary>
    /// Returns null, so nothing runs at simulation start or before 2D physics; only
    /// UpdateConsistent supplies work.
    /// </summary>
    public System.Action InitializeSimulation
    {
        get
        {
            return null;
        }
    }

    public System.Action BeforePhysics2D
    {
        get
        {
            return null;
        }
    }

    public System.Action UpdateConsistent
    {
        get
        {
            return UpdatePropeller;
        }
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        ZALVETIA.GameSDK.ConsistentServicesStepper.RegisterConsistentService(this);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        ZALVETIA.GameSDK.ConsistentServicesStepper.UnRegisterConsistentService(this);
    }

    private void UpdatePropeller()
    {
        if (parentRigidbody == null)
        {
            // The search only runs when the propeller sits at least two levels below a root, so a
            // root or a direct child never binds a body.
            if (transform.parent != null && transform.parent.parent != null)
                parentRigidbody = transform.GetComponentInParent<Rigidbody>();

            if (parentRigidbody != null)
            {
                // Y is zeroed so only the horizontal offset counts. Example: min 0, max 2 and an
                // offset of 1 give deviationFactor 0.5, and angular drag halfway between min and
                // max; InverseLerp clamps the factor to 0..1.
                Vector3 centeroffset = (transform.position - parentRigidbody.worldCenterOfMass);
                centeroffset.y = 0;

                deviationFactor = Mathf.InverseLerp(minCenterOfMassDeviation, maxCenterOfMassDeviation, centeroffset.magnitude);

                float angularDrag = Mathf.Lerp(minAngularDrag, maxAngularDrag, deviationFactor);

                parentRigidbody.angularDrag = angularDrag;
                Debug.Log("Center of Mass deviation: " + centeroffset.magnitude);
            }
        }

        if (parentRigidbody == null)
            return;

        // Blends local and world up: at factor 0 it is world up plus a 0.1 local tilt, at factor 1
        // it is half local up, half world up, plus the tilt; normalizing keeps only the direction.
        forceDirection = (transform.up * deviationFactor * 0.5f
             + Vector3.up * (1 - deviationFactor * 0.5f)
             + transform.up * 0.1f).normalized;

        if (parentRigidbody.worldCenterOfMass.y < hoverHeight)
        {
            // Multiplying by mass makes the acceleration independent of how heavy the body is; the
            // force acts 24 units above the propeller.
            parentRigidbody.AddForceAtPosition(forceDirection * parentRigidbody.mass * antiGravityForce, transform.position + Vector3.up * 24);
        }
        else
        {
            parentRigidbody.AddForceAtPosition(forceDirection * parentRigidbody.mass * 900, transform.position + Vector3.up * 24);

            Vector3 velocity = parentRigidbody.velocity;
            // Vertical speed can't drop below -10 while at or above hoverHeight, and horizontal
            // speed is untouched.
            velocity.y = Mathf.Max(velocity.y, -10);
            parentRigidbody.velocity = velocity;
        }
    }
}
