using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

/// <summary>
/// Since default order is 25 and Lego's particle systems within the characters start between these there's a conflict with the world space conversion.
/// Easiest fix is to use ConsistentServices that are basically BeforeEx & AfterEx Updates.
/// 
/// They do generate a bit of garbage, luckily they will only be present if at least one ICharacterController is active.
/// </summary>
public class FrictionCharacterController_ConsistentStepped : AFrictionCharacterController, IConsistentService
{
    private struct SimualatedBrickHit
    {
        public SimulatedBrick SimulatedBrick;
        public RaycastHit hit;
    }

    [SerializeField] 
    [Header("Mass / Distribution")]
    private float mass = 200;
    [SerializeField]
    private List<ProjectAgentRaySetting> _massDistributionRays;

    [SerializeField]
    Rigidbody rigidbody;

    private List<SimualatedBrickHit> hitBricks;

    private RaycastHit[] hits = new RaycastHit[1];
    
    /// <summary>
    /// Runs after the default order of 25, as the class summary explains.
    /// </summary>
    public int Order => 26;

    public Action InitializeSimulation => null;
    public Action BeforePhysics2D => BeforePhysics;
    
    public Action UpdateConsistent => AfterMovement;

    /// <summary>
    /// An empty ray list gets one default ray at local up, length 10, so there is always at least
    /// one mass probe; the hit list is sized to the ray count.
    /// </summary>
    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();
        
        if (_massDistributionRays.Count == 0)
        {
            _massDistributionRays.Add(new ProjectAgentRaySetting(Vector3.up, 10f));
        }

        hitBricks = new List<SimualatedBrickHit>(_massDistributionRays.Count);
    }
    
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        ConsistentServicesStepper.RegisterConsistentService(this);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        ConsistentServicesStepper.UnRegisterConsistentService(this);
    }

    protected void BeforePhysics()
    {
        // If a physics rigidbody is set we want to use that. Otherwise movement is done within the afterphysics
        PrepareMovement(ConsistentServicesStepper.DeltaTime, rigidbody != null);
        if (!Active) return;
        
        if (rigidbody == null)
        {
            Move();
        }
        else
        {
            var start = rigidbody.position;
            var delta = new Vector3(currentMoveOffset.x, 0, currentMoveOffset.y);
            var end = start + delta;
            
            rigidbody.MovePosition(end);
        }
        
        hitBricks.Clear();
        for (int i = 0; i < _massDistributionRays.Count; i++)
        {
            var massRayConfig = _massDistributionRays[i];
            var massHitOrigin = transform.TransformPoint(massRayConfig.CastPositionLocal);
            
            // Only the first hit per ray is kept because the buffer holds one entry; triggers are
            // ignored.
            if (ConstructionSpotPhysicsHandler.PhysicsScene.Raycast(massHitOrigin,
                Vector3.down, hits, massRayConfig.CastRayLength, Config_Lego.BrickLayerMask, QueryTriggerInteraction.Ignore) != 0)
            {
                var hit = hits[0];
                var brick = hit.collider.GetComponentInParent<SimulatedBrick>();
                if (brick != null)
                {
                    hitBricks.Add(new SimualatedBrickHit()
                    {
                        SimulatedBrick = brick,
                        hit = hit
                    });
                }
            }
        }
        
        for (int i = 0; i < hitBricks.Count; i++)
        {
            var singleHit = hitBricks[i];
            if (singleHit.SimulatedBrick.Cluster.IsStaticCluster)
            {
                // Weight is split evenly over every brick hit, not only static ones, so with 4
                // hits of which 2 are static, each static brick gets a quarter of mass times
                // gravity.
                var f = mass * Physics.gravity / (float) hitBricks.Count;
                singleHit.SimulatedBrick.AddForceAtPosition(f, singleHit.hit.point, ForceMode.Force);
            }
        }
    }
}
