/*
 * On each enable, applies one explosion force from explosionCenter's position to every listed
 * rigidbody, using the configured force, radius and upward modifier.
 */
using UnityEngine;

namespace TelroDex.Trailer
{
    public class ExplodeOnEnable : MonoBehaviour
    {
        public float force = 10f;
        public float upModifier = 3;
        public float radius = 100f;

        public Transform explosionCenter;
        public Rigidbody[] rbs;

        private void OnEnable()
        {
            Explode();
        }

        private void Explode()
        {
            foreach (var rb in rbs)
            {
                rb.AddExplosionForce(force, explosionCenter.position, radius, upModifier);
            }
        }
    }
}
