/*
 * Public flags act as one-shot triggers for every Rigidbody under this object, including inactive
 * ones collected in Awake. Update checks the flags every frame and clears each one after it has
 * been acted on. The triggers can make all bodies kinematic, make them dynamic, or push them away
 * from explosionCenter.
 */
using UnityEngine;

public class TrailerBrick_Explode : MonoBehaviour
{

    public bool explode = false;

    public float force = 10.0f;
    public float upModifier = 3.0f;
    public float radius = 100.0f;

    public bool setKinematic;
    public bool setNotKinematic;

    public Transform explosionCenter;

    private Rigidbody[] rbs;

    void Awake()
    {
        rbs = GetComponentsInChildren<Rigidbody>(true);
    }

    void Explode()
    {
        foreach (Rigidbody rb in rbs)
        {
            Debug.Log(rb.gameObject.name);
            // Every body uses the same center, radius and upward modifier, and a body farther than
            // radius from the center gets no force.
            rb.AddExplosionForce(this.force, explosionCenter.position, this.radius, this.upModifier);
        }
    }

    void Update()
    {
        if(setKinematic)
        {
            foreach (Rigidbody rb in rbs)
            {
                rb.isKinematic = true;
                setKinematic = false;
            }
        }
        if (setNotKinematic)
        {
            foreach (Rigidbody rb in rbs)
            {
                rb.isKinematic = false;
                setNotKinematic = false;
            }
        }

        if (explode)
        {
            if (rbs != null)
            {
                Explode();
                explode = false;
            }
        }
    }
}
