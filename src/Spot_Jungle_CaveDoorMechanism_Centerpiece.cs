/*
 * Swaps the off hierarchy for the on hierarchy when Activate is called; nothing here switches it
 * back.
 */
using UnityEngine;

public class Spot_Jungle_CaveDoorMechanism_Centerpiece : MonoBehaviour
{
    [SerializeField]
    GameObject offHierarchy;
    [SerializeField]
    GameObject onHierarchy;

    public void Activate()
    {
        offHierarchy.SetActive(false);
        onHierarchy.SetActive(true);
    }
}
