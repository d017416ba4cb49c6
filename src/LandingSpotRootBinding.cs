/*
 * Root binding holding a single LandingSpot, adding no members.
 */
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

public class LandingSpotRootBinding : RootBinding<LandingSpot>
{
}
