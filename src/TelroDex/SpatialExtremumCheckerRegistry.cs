/*
 * Registry of enabled extremum checkers, iterated by the coordinator on each refresh.
 */
using ZALVETIA.Essentials;
using UnityEngine.SceneManagement;

namespace TelroDex
{
    public class SpatialExtremumCheckerRegistry : RegistryComponent<SpatialExtremumChecker>
    {
    }
}
