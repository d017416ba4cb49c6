/*
 * Destroys this game object during the physics step once its height drops below groundLevel.
 */
using UnityEngine;
 
namespace AmazingAssets.DynamicRadialMasks
{
    public class KillZone : MonoBehaviour
    {
        public float groundLevel;
 
        void FixedUpdate()
        {
            if (transform.position.y < groundLevel)
            {
                Destroy(gameObject);
            }
        }
    }
}
