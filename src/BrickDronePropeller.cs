/*
 * Registers a powered propeller with the lifter on its parent body, then switches itself off.
 * Nothing happens until something sets hasPower, as BrickDroneBatteryPack does. On the first step
 * after that which finds a Rigidbody among the parents, the propeller adds a BrickDroneLifter if
 * the body has none. It passes its tuning only if the lifter has none yet, adds its own transform
 * as a lift point and disables this component.
 */
using UnityEngine;
using ZALVETIA.Essentials;

public class BrickDronePropeller : MonoBehaviour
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
    private float maxAntiGravityForce;

    [SerializeField]
    private float hoverHeight;

    private Rigidbody parentRigidbody;

    private UnityEngine.Playables.PlayableDirector director;

    public bool hasPower { get; set; }

    /// <summary>
    /// Expects a PlayableDirector on this object and starts it.
    /// </summary>
    public void Spin()
    {
        director = GetComponent<UnityEngine.Playables.PlayableDirector>();
        director.Play();
    }

    void FixedUpdate()
    {
        if (!hasPower)
        {
            return;
        }

        if (parentRigidbody == null)
        {
            if (transform.parent != null && transform.parent.parent != null)
                parentRigidbody = transform.GetComponentInParent<Rigidbody>();

            if (parentRigidbody != null)
            {
                BrickDroneLifter dl = parentRigidbody.GetComponent<BrickDroneLifter>();
                if (dl == null)
                {
                    dl = parentRigidbody.gameObject.AddComponent<BrickDroneLifter>();
                }

                // A hoverHeight below 0 means the lifter still has its default, so propellers
                // added later keep the first propeller's settings and body.
                if (dl.hoverHeight < 0) {
                dl.SetValues(minCenterOfMassDeviation, maxCenterOfMassDeviation, minAngularDrag, maxAngularDrag, hoverHeight);
                dl.rigidbody = parentRigidbody;
                }

                dl.AddLiftTransform(transform, antiGravityForce, maxAntiGravityForce);

                // Disabling stops FixedUpdate, so this transform is added to the lifter only once.
                this.enabled = false;
            }
        }
    }
}
