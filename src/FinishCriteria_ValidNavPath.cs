/*
 * Decides achievement by navmesh pathfinding from the start agent to the end point, computed
 * whenever the navmesh updater reports a build mode change before simulation starts. The agent is
 * enabled only for the duration of that calculation.
 */
using System.Collections;
using ZALVETIA.Essentials;
using TelroDex;
using ZALVETIA.GameSDK;
using UnityEngine;
using UnityEngine.AI;

public class FinishCriteria_ValidNavPath : ALevelFinishCriteria
{
  [SerializeField] private FinishCriteria_NavMeshUpdater navMeshUpdater = default;

  [SerializeField] private NavMeshAgent agentOnStartPoint = default;
  [SerializeField] private Transform endPoint = default;

  [SerializeField, Tooltip("inverted: Goal is achieved if no valid path found!")] private bool invert = default;

  private NavMeshPath path;

  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
          base.AwakeEx()
      );

    // One path object is allocated and reused for every calculation.
    this.path = new NavMeshPath();
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();

    // The agent stays disabled except while a path is being calculated.
    agentOnStartPoint.enabled = false;

    navMeshUpdater.NavMeshBuildModeChanged += NavMeshUpdater_NavMeshBuildModeChanged;
  }

  protected override void OnDisableEx()
  {
    base.OnDisableEx();
    agentOnStartPoint.enabled = false;

    navMeshUpdater.NavMeshBuildModeChanged -= NavMeshUpdater_NavMeshBuildModeChanged;
  }

  private void NavMeshUpdater_NavMeshBuildModeChanged()
  {
    // After simulation starts, Achieved keeps its last value.
    if( ConsistentServicesStepper.SimulationStarted )
      return;

    agentOnStartPoint.enabled = true;

    if (invert)
    {
      // Inverted: achieved when no path is found or the found path is incomplete; status is not
      // read if CalculatePath fails.
      Achieved = !agentOnStartPoint.CalculatePath(endPoint.position, path) || path.status != NavMeshPathStatus.PathComplete;      
    }
    else {
      // Achieved only when a path is found and it reaches the end point completely.
      Achieved = agentOnStartPoint.CalculatePath(endPoint.position, path) && path.status == NavMeshPathStatus.PathComplete;
    }

    agentOnStartPoint.enabled = false;
  }

}
