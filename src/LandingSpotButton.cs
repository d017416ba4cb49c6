/*
 * Button that moves the bound minifigure onto the bound landing spot. It warps the figure's
 * NavMeshAgent to the spot's position and copies the spot's rotation.
 */
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.AI;

public class LandingSpotButton : CSButton<IBinding<LandingSpot>, IBinding<MinifigureAnimatorUpdater>>
{
    protected override void OnClicked()
    {
        // Both bindings must hold data, otherwise the click does nothing.
        if (!Source.IsBound || !Source2.IsBound)
        {
            return;
        }

        var landingSpotTransform = Source.Data.transform;

        var minifigureTransform = Source2.Data.transform;

        var minifigureNavMeshAgent = Source2.Data.GetComponent<NavMeshAgent>();

        // Warp moves the agent without pathing and keeps it on the NavMesh, unlike setting the
        // transform directly.
        minifigureNavMeshAgent.Warp(landingSpotTransform.position);
        minifigureTransform.rotation = landingSpotTransform.rotation;
    }
}
