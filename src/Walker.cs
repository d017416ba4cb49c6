/*
 * Walks a character controller along a navmesh path toward endPoint, and hands the body to physics
 * when the construction breaks. AwakeEx fetches two named bool bindings, the agent and the
 * controller. The component registers with the consistent stepper, which calls InitializeAgent at
 * simulation start and UpdateAgent before 2D physics. Each update recomputes the path, publishes
 * whether it is complete and steers the controller toward the next corner. The NavMeshAgent only
 * anchors the walker on the navmesh and is kept stopped.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.MRBPhysics;
using UnityEngine.AI;

public class Walker : InitializationBehaviour, ZALVETIA.GameSDK.IConsistentService
{
    [SerializeField]
    private Transform endPoint;

    NavMeshAgent agent;
    ICharacterController characterController;
    NavMeshPath path;

    [Injected]
    private RootBinding<bool> constructionBrokenRootBinding;
    [SerializeField]
    private string constructionBrokenRootBindingName;

    [Injected]
    private ZALVETIA.Essentials.RootBinding<bool> validNavPathBinding;
    [SerializeField]
    private string validNavPathBindingName;

    /// <summary>
    /// Chooses whether the walker keeps following a partial path or stands still when endPoint
    /// cannot be fully reached.
    /// </summary>
    public enum UncompletePathBehaviourEnum
    {
        WalkAsFarAsPossible,
        StopAndStare
    }
    [SerializeField]
    UncompletePathBehaviourEnum uncompletePathBehaviour;

	[SerializeField]
	Rigidbody agentRigidbody;

	[SerializeField]
	GameObject worldColliderParent;

	[SerializeField]
	bool stopOnBrokenConstruction = true;

	public int Order 
    { 
        get
        {
            return 25;
        }
    }

    public Action InitializeSimulation 
    { 
        get
        {
            return new Action(InitializeAgent);
        }
    }

    public Action BeforePhysics2D 
    { 
        get
        {
            return new System.Action(UpdateAgent);
        }
    }

    public Action UpdateConsistent 
    { 
        get
        {
            return null;
        }
    }

    private bool ConstructionBroken
    {
        get
        {
            // Reads false while the binding is not bound.
            return constructionBrokenRootBinding.IsBound && constructionBrokenRootBinding.Data;
        }
        set
        {
            // Returning early on an unchanged value keeps the side effects below from repeating
            // every step.
            if (constructionBrokenRootBinding.Data == value)
            {
                return;
            }

            constructionBrokenRootBinding.SetImmediate(value);

            if (stopOnBrokenConstruction)
            {
                (characterController as MonoBehaviour).enabled = !value;

				// Breaking makes the body non-kinematic, carries over the controller's last
				// velocity with LastVelocity x and y mapped to world x and z, and turns the world
				// colliders on. Clearing reverses each of these steps.
				agentRigidbody.isKinematic = !value;
				agentRigidbody.velocity = new Vector3(characterController.LastVelocity.x, 0, characterController.LastVelocity.y);
				worldColliderParent.SetActive(value);

				if (value)
				{
					// The reward is granted each time the flag changes from false to true.
					TelroDex.Unlockables.RewardProfile.instance.Reward(TelroDex.Config_Lego.WalkerSimulationFailedOnce_AchievementReward);
				}
			}

        }
    }

    private bool CompletePath
    {
        get
        {
            return validNavPathBinding.IsBound && validNavPathBinding.Data;
        }
        set
        {
            validNavPathBinding.SetImmediate(value);
        }
    }

	protected override System.Collections.IEnumerable AwakeEx ()
	{
		// Waits for the base awake and both named binding lookups to finish before the components
		// are fetched.
		yield return WaitAll (base.AwakeEx (), 
			GetService (out validNavPathBinding, validNavPathBindingName),
			GetService (out constructionBrokenRootBinding, constructionBrokenRootBindingName));

		agent = GetComponent<NavMeshAgent>();

		characterController = GetComponent<ICharacterController>();

		// World colliders start off and are only switched on by a broken construction.
		worldColliderParent.SetActive(false);
	}

    protected override void OnEnableEx()
    {
        ZALVETIA.GameSDK.ConsistentServicesStepper.RegisterConsistentService(this);
        base.OnEnableEx();
        // Resets both flags on every enable, so a broken state from a previous run does not carry
        // over.
        InitializeAgent();
    }

    protected override void OnDisableEx()
    {
        ZALVETIA.GameSDK.ConsistentServicesStepper.UnRegisterConsistentService(this);
        base.OnDisableEx();

        if (agent != null)
            agent.enabled = false;
    }

    void InitializeAgent ()
    {
        if (agent != null)
            agent.enabled = false;

        // Setting false only triggers the setter's side effects if the binding currently holds
        // true.
        ConstructionBroken = false;
        CompletePath = true;
    }

    void UpdateAgent ()
    {
        //Update ConstructionBroken
        if (BrickClusterManager.instance.ConstructionBroken && !ConstructionBroken)
        {
            ConstructionBroken = true;
        }

        if (stopOnBrokenConstruction && ConstructionBroken)
        {
            agent.enabled = false;
        }
        else
        {
			// Re-enables the agent and clears its path. If it is not on the navmesh, the agent is
			// turned off again and this step does no movement.
			if (!(agent.enabled))
			{
				agent.enabled = true;
				agent.ResetPath();

				if (!(agent.isOnNavMesh))
				{
					agent.enabled = false;
					return;
				}
			}

            // The agent never moves itself; all movement goes through SetMoveInput on the
            // controller.
            agent.isStopped = true;

            if (path == null)
                path = new NavMeshPath();

            // -1 is the all-areas mask, and the same path object is reused every step to avoid
            // allocations.
            NavMesh.CalculatePath(agent.transform.position, endPoint.position, -1, path);

            CompletePath = path.status == NavMeshPathStatus.PathComplete;

            // Fewer than two corners means there is no next waypoint, so no input is sent. Only
            // index 1, the first corner after the start, is used.
            if (path.GetCornersNonAlloc(pathCornersHelper) <= 1)
                return;

            if (CompletePath || uncompletePathBehaviour == UncompletePathBehaviourEnum.WalkAsFarAsPossible)
            {
                // The offset to the next corner is flattened onto the ground plane, then reduced
                // to a 2D vector by XZ().
                Vector2 targetMoveVector = Vector3.ProjectOnPlane(pathCornersHelper[1] - transform.position, Vector3.up).XZ();

                // Within 0.1 units of the corner, no new input is sent this step.
                if (targetMoveVector.magnitude < 0.1f)
                    return;

                characterController.SetMoveInput(targetMoveVector.normalized, false, ICharacterController.InputVectorSpace.World);
            }
        }
    }

    /// <summary>
    /// Scratch buffer for path corners; its length of 5 caps how many corners GetCornersNonAlloc
    /// copies.
    /// </summary>
    Vector3[] pathCornersHelper = new Vector3[5];
}
