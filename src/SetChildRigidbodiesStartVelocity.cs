/*
 * Every rigidbody on this object and its children gets the configured velocity once, at Start.
 */
using UnityEngine;

public class SetChildRigidbodiesStartVelocity : MonoBehaviour
{
    [SerializeField]
    Vector3 velocity;

    void Start()
    {
        foreach (Rigidbody rigidbody in GetComponentsInChildren<Rigidbody>())
        {
            rigidbody.velocity = velocity;
        }
    }
}
