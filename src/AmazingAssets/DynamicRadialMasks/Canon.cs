using UnityEngine;
 
namespace AmazingAssets.DynamicRadialMasks
{
    public class Canon : MonoBehaviour
    {
        public GameObject prefab;
        public float impulseStrength = 1;
 
 
 
        void Update()
        {
            //If left mouse is pressed
            if (Input.GetMouseButtonDown(0))
            {
                //Create mouse position ray
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
 
 
                //Create new box, set position, and add force in mouse ray direction
                GameObject clone = Instantiate(prefab);
                // The prefab may be an inactive template, so the clone is activated explicitly.
                clone.SetActive(true);
                // Hides the clones from the hierarchy so that spawned boxes do not clutter it.
                clone.hideFlags = HideFlags.HideInHierarchy;
                // Spawns one unit below the ray origin, so the box leaves from just under the
                // camera.
                clone.transform.position = ray.origin - Vector3.up;
                // An impulse applies the whole force at once and takes the body's mass into
                // account.
                clone.GetComponent<Rigidbody>().AddForce(ray.direction.normalized * impulseStrength, ForceMode.Impulse);
            }
        }
    }
}
