/*
 * Marks the level criterion achieved when every SpatialExtremumChecker under this object reports
 * fulfilled, re-evaluating each time the coordinator raises UpdatedCheckers. Services are resolved
 * in AwakeEx before OnEnableEx subscribes to the coordinator.
 */
using System.Collections;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

public class FinishCriteria_SpatialExtremum : ALevelFinishCriteria
{
  [SerializeField] private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

  private SpatialExtremumChecker[] spatialExtremumCheckers;

  [Injected] private SpatialExtremumCheckerCoordinator spatialExtremumCheckerCoordinator;

  [Injected] IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;

  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
        base.AwakeEx(),
        GetService( out this.spatialExtremumCheckerCoordinator ),
        GetService( out this.manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName )
    );

    // Gathered once, inactive children included; with no checkers, All returns true, so satisfied
    // is true.
    this.spatialExtremumCheckers = GetComponentsInChildren<SpatialExtremumChecker>( true );
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();
    this.spatialExtremumCheckerCoordinator.UpdatedCheckers += SpatialExtremumCheckerCoordinator_Updated;
  }

  protected override void OnDisableEx()
  {
    base.OnDisableEx();
    // Unsubscribes only when a coordinator was assigned.
    if( this.spatialExtremumCheckerCoordinator != null )
    {
      this.spatialExtremumCheckerCoordinator.UpdatedCheckers -= SpatialExtremumCheckerCoordinator_Updated;
    }
  }

  private void SpatialExtremumCheckerCoordinator_Updated()
  {
    // The base class decides whether evaluation may run at all.
    if( !this.ShouldUpdateAchieved )
      return;

    var satisfied = spatialExtremumCheckers.All( c => c.IsFulfilled );

    // While the binding is bound and valid, Achieved can only be cleared, never set: a satisfied
    // result leaves the previous value in place.
    if( this.manipulatedBrickMetaBinding.IsBound && manipulatedBrickMetaBinding.Data.Valid )
    {
      if( !satisfied )
        this.Achieved = false;
    }
    else
    {
      this.Achieved = satisfied;
    }


  }
}
