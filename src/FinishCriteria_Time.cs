/*
 * Achieves the criterion once the stepper's simulation time passes the configured time.
 * Registering as a consistent service makes the stepper call ConsistentUpdate, and any simulation
 * state change resets Achieved to false.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

public class FinishCriteria_Time : ALevelFinishCriteria, IConsistentService
{
  [SerializeField] private float time = default;

  [Injected] private ConsistentServicesStepper servicesStepper;

  public int Order => 27;

  /// <summary>
  /// Only UpdateConsistent supplies a callback; this hook and BeforePhysics2D return null.
  /// </summary>
  public System.Action InitializeSimulation => null;

  public System.Action BeforePhysics2D => null;

  public System.Action UpdateConsistent => ConsistentUpdate;

  /// <summary>
  /// Fraction of the target time elapsed, e.g. time 10 and stepper time 4 give 0.4, capped at 1.
  /// </summary>
  public float Progress => Mathf.Clamp01( ConsistentServicesStepper.Time / time );

  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
        base.AwakeEx(),
        GetService( out this.servicesStepper )
    );
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();
    this.servicesStepper.SimulationStateChanged += ServicesStepper_SimulationStateChanged;
    ConsistentServicesStepper.RegisterConsistentService( this );
  }

  protected override void OnDisableEx()
  {
    base.OnDisableEx();
    this.servicesStepper.SimulationStateChanged -= ServicesStepper_SimulationStateChanged;
    ConsistentServicesStepper.UnRegisterConsistentService( this );
  }

  private void ServicesStepper_SimulationStateChanged( ConsistentServicesStepper.SimulationState obj )
  {
    // Any state change clears the result, so time must pass the target again before it is
    // achieved.
    this.Achieved = false;
  }

  private void ConsistentUpdate()
  {
    // Strictly greater: at exactly the target time the criterion is not yet achieved; this method
    // never clears it.
    if( ConsistentServicesStepper.Time > time )
      this.Achieved = true;
  }
}
