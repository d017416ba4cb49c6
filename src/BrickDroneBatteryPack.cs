/*
 * Powers the drone propellers under the first Rigidbody found among this object's parents. On the
 * physics step that first finds that body, each BrickDronePropeller beneath it starts its
 * animation and has hasPower set, which is what allows the propellers to register lift.
 */
using UnityEngine;

public class BrickDroneBatteryPack : MonoBehaviour
{
    private Rigidbody parentRigidbody;
    private BrickDronePropeller[] propellers;

    void FixedUpdate()
    {
        if (parentRigidbody == null)
        {
            if (transform.parent != null && transform.parent.parent != null)
                parentRigidbody = transform.GetComponentInParent<Rigidbody>();

            if (parentRigidbody != null)
            {
                propellers = parentRigidbody.GetComponentsInChildren<BrickDronePropeller>();
                foreach (BrickDronePropeller propeller in propellers)
                {
                    if (propeller != null)
                    {
                        propeller.Spin();
                        propeller.hasPower = true;
                    }
                }
            }
        }
    }
}
