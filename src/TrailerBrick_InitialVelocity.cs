/*
 * Gives the Rigidbody on this object a starting spin once, in Start; an object without a Rigidbody
 * is left alone.
 */
using UnityEngine;

public class TrailerBrick_InitialVelocity : MonoBehaviour
{
    public Vector3 angularVelocity;
    

    void Start()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.angularVelocity = angularVelocity;
        }
    }
}
