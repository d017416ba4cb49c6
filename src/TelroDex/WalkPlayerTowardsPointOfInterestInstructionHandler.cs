/*
 * Walks the selected minifigure to a point of interest by sending world-space move input to its
 * character controller on each frame, aiming at the next corner of a NavMesh path. Parameters: [0]
 * is the POI name, [1] an optional child transform, [2] "false" to skip waiting for the stop, [3]
 * the arrival distance and [4] "true" to report success at once. Each stuck case warps the agent
 * to the destination and reports SUCCESS. The finally block turns a result that is still NONE into
 * FAILURE.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;

using ZALVETIA.InstructionMachine;

using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.AI;
using System.Linq;

namespace TelroDex
{
    public class WalkPlayerTowardsPointOfInterestInstructionHandler : AInstructionHandler
    {
        private const float defaultWalkTowardsAccuracy = 20f;
        private const float maxNavmeshSampleDistance = 20f; //this just needs to for the SamplePosition method to find the navmesh

        /// <summary>
        /// A static buffer shared by every handler. Only corners 0 and 1 are read, so five corners
        /// are enough.
        /// </summary>
        private static Vector3[] pathCornersHelper = new Vector3[5];

        [Injected]
        private SelectedMinifigureBinding selectedMinifigureBinding;
        [SerializeField]
        private string selectedMinifigureBindingName;

        /// <summary>
        /// The three retry checks share this count within one run, so the sixth failed frame in
        /// total, whichever check it is, triggers the warp.
        /// </summary>
        private int errorCounter = 0;

        protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                // Falls back to a lookup by the serialized name when injection has not filled the
                // field.
                if (selectedMinifigureBinding.IsNull())
                {
                    Injection.Get(out selectedMinifigureBinding, this, selectedMinifigureBindingName);
                }

                errorCounter = 0;

                string poiName = instruction.parameters[0];
                PointOfInterest pointOfInterest = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
                if (pointOfInterest == null)
                {
                    // If no registered POI has this name, a POI binding injected under the same
                    // name is tried.
                    pointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, poiName)?.Data;
                }
                if (pointOfInterest == null)
                {
                    CSDebug.LogError("Could not find PointOfInterest with InjectName " + poiName);
                    return;
                }

                Transform destination = pointOfInterest.transform;
                if (instruction.parameters.Length > 1)
                {
                    string poiSubPoiName = instruction.parameters[1];
                    if (!string.IsNullOrWhiteSpace(poiSubPoiName))
                    {
                        // The POI's transform is replaced by the child that Find returns for this
                        // name.
                        destination = pointOfInterest.transform.Find(poiSubPoiName, true);
                    }
                }

                NavMeshAgent agent = selectedMinifigureBinding.Data.GetComponent<NavMeshAgent>();
                ICharacterController characterController = selectedMinifigureBinding.Data.GetComponent<ICharacterController>();

                NavMeshSurface minifigureGrid = Injection.Get<NavMeshSurface>(this);

                // The agent is enabled only for the walk when it was disabled before, and it is
                // disabled again after arrival.
                bool originalState = agent.enabled;
                agent.velocity = Vector3.zero;
                agent.angularSpeed = 0;

                float walkTowardsAccuracy;
                if (instruction.parameters.Length < 4
                    || !float.TryParse(instruction.parameters[3], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out walkTowardsAccuracy))
                {
                    walkTowardsAccuracy = defaultWalkTowardsAccuracy;
                }
                // Parameter [3] is parsed with the invariant culture. For example, "0.5" becomes
                // 2, and a missing or unparsable value gives 20.
                walkTowardsAccuracy = Mathf.Max(2f, walkTowardsAccuracy);

                // The walk still runs after this. The finally block keeps this SUCCESS even if the
                // walk is cancelled.
                if (instruction.parameters.Length > 4 && instruction.parameters[4].ToLower() == "true")
                {
                    request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                }

                await Task.Yield(); //workaround, this is needed when posing happens in the same frame in which the handler is executed

                if (!originalState)
                {
                    agent.enabled = true;
                    // If the agent cannot stand on the NavMesh, it is disabled again and warped
                    // straight to the destination.
                    if (!agent.isOnNavMesh)
                    {
                        agent.enabled = false;
                        CSDebug.LogError("Unable to create agent on navmesh.");
                        agent.Warp(destination.position);
                        request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                        return;
                    }
                }

                Vector2 nextPosition = Vector2.zero;
                NavMeshPath nextPath = new NavMeshPath();

                while (!request.CancellationToken.IsCancellationRequested)
                {
                    // With no result set, returning here ends in FAILURE through the finally
                    // block.
                    if (agent.IsNull())
                    {
                        return;
                    }

                    if (!agent.isOnNavMesh)
                    {
                        errorCounter++;
                        if (errorCounter > 5)
                        {
                            CSDebug.LogError("Player was too long off NavMesh so this exited abnormally.");
                            agent.Warp(destination.position);
                            request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                            return;
                        }
                        await Task.Yield();
                        continue;
                    }

                    while (true)
                    {
                        // The bounds are axis-aligned and 80% of the surface size; a size of
                        // (50,10,50) gives (40,8,40). The loop waits only when the destination
                        // lies inside these bounds and has no NavMesh within walkTowardsAccuracy −
                        // 1; with the default 20 that radius is 19.
                        Bounds gridBounds = new Bounds(minifigureGrid.transform.position + minifigureGrid.center, minifigureGrid.size * 0.8f);
                        // destination is inside of grid bounds however it's point does not lie on a suitable area
                        if (!gridBounds.Contains(destination.position) || NavMesh.SamplePosition(destination.position, out _, walkTowardsAccuracy - 1f, ~0))
                        {
                            break;
                        }

                        errorCounter++;
                        if (errorCounter > 5)
                        {
                            CSDebug.LogError("Point lies outside walkable space.");
                            agent.Warp(destination.position);
                            request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                            return;
                        }
                        await Task.Yield();
                    }

                    Vector3 nextPoint;
                    while (true)
                    {
                        if (nextPath == null)
                        {
                            nextPath = new NavMeshPath();
                        }

                        Vector3 nextNav = Vector3.zero;
                        NavMeshHit navHit = default;
                        // Samples points from the destination toward the agent at 0%, 10%, up to
                        // 90% of the way, and the first one within 20 units of the NavMesh wins.
                        for (int i = 0; i < 10; i++)
                        {
                            nextNav = Vector3.Lerp(destination.position, agent.transform.position, i / 10f);
                            if (NavMesh.SamplePosition(nextNav, out navHit, maxNavmeshSampleDistance, ~0))
                            {
                                break; 
                            }
                        }

                        // Find final endpoint
                        if (!navHit.hit)
                        {
                            CSDebug.LogError("Unable to find path-end-point.");
                            agent.Warp(destination.position);
                            request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                            return;
                        }
                       
                        nextNav = navHit.position;
                        // The success flag is ignored, and the corner count decides instead.
                        NavMesh.CalculatePath(agent.transform.position, nextNav, ~0, nextPath);

                        // calculates path to see if there's a reachable next point
                        int cornerCount = nextPath.GetCornersNonAlloc(pathCornersHelper);

                        // Corner 0 is the path start, so corner 1 is the next waypoint to head
                        // for.
                        if (cornerCount > 1)
                        {
                            nextPoint = pathCornersHelper[1]; // next reachable path point
                            break;
                        }

                        // if there is no next path point
                        if (Vector2.Distance(ZALVETIA.Essentials.Math.Vector3Helper.XZ(nextNav), ZALVETIA.Essentials.Math.Vector3Helper.XZ(agent.transform.position)) < 0.1f)
                        {
                            nextPoint = nextNav; //current position on grid seems reachable = end of path
                            break;
                        }

                        errorCounter++;
                        if (errorCounter > 5)
                        {
                            CSDebug.LogError("Path was too long Pending so this exited abnormally.");
                            agent.Warp(destination.position);
                            request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                            return;
                        }
                        await Task.Yield();
                    }

                    // Simple Pursuit

                    if (Vector2.Distance(ZALVETIA.Essentials.Math.Vector3Helper.XZ(agent.transform.position), ZALVETIA.Essentials.Math.Vector3Helper.XZ(destination.position)) < walkTowardsAccuracy)
                    {
                        break;
                    }

                    // The offset is flattened to XZ and clamped to length 1. For example, (3,0,4)
                    // becomes (0.6,0.8), while (0.3,0,0.4) stays (0.3,0.4), so the input weakens
                    // close to the corner.
                    nextPosition = ZALVETIA.Essentials.Math.Vector3Helper.XZ(Vector3.ProjectOnPlane(nextPoint - agent.transform.position, Vector3.up));
                    nextPosition = Vector3.ClampMagnitude(nextPosition, 1f);

                    characterController.SetMoveInput(nextPosition, false, ICharacterController.InputVectorSpace.World);

                    await Task.Yield();
                }

                // This point is reached on arrival or on cancellation, and only arrival goes on.
                if (!request.CancellationToken.IsCancellationRequested)
                {
                    if (!originalState)
                    {
                        agent.enabled = false;
                    }

                    bool doTurn;
                    if (instruction.parameters.Length > 2)
                    {
                        // Any value other than "false", in any letter case, keeps the wait for the
                        // stop on.
                        doTurn = instruction.parameters[2].ToLower() != "false";
                    }
                    else
                    {
                        doTurn = true;
                    }

                    if (doTurn)
                    { 
                        //doTurn on at poi, or at any rotation if parameter not set at all.

                        while (!request.CancellationToken.IsCancellationRequested)
                        {
                            // Succeeds once the controller's speed is 0.1 or less. A cancellation
                            // before that leaves NONE, which finally turns into FAILURE.
                            if (characterController.Velocity.magnitude <= 0.1)
                            {
                                request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                                break;
                            }

                            await Task.Yield();
                        }
                    }
                    else
                    {   //doTurn off at poi with set rotation on agent


                        // Stops the agent's motion and turning, and succeeds without waiting for
                        // the controller to stop.
                        agent.velocity = Vector3.zero;
                        agent.angularSpeed = 0;

                        request.Result = ZALVETIA.Essentials.CallResult.SUCCESS;
                    }
                }
            }
            finally
            {
                // This runs for every exit, including early returns, cancellation and exceptions,
                // so the request never stays NONE.
                if (request.Result == ZALVETIA.Essentials.CallResult.NONE)
                {
                    request.Result = ZALVETIA.Essentials.CallResult.FAILURE;
                }
            }
        }

    }
}
