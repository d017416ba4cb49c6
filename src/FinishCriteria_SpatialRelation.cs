/*
 * Marks the level criterion achieved when every child SpatialRelationChecker is fulfilled. Brick
 * graph updates and validity flips of the manipulated brick meta only set a dirty flag, and
 * LateUpdate runs UpdateAchieved at most once per frame however many events arrived. AwakeEx waits
 * for the services and for each checker to finish its own awake before any evaluation can happen.
 */
using System.Collections;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

public class FinishCriteria_SpatialRelation : ALevelFinishCriteria
{
  [SerializeField] private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

  private SpatialRelationChecker[] spatialRelationCheckers;

  [Injected] IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;

  [Injected] ConstructionChangedEventHandler constructionChangedEventHandler;

  private bool dirty;

  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
        base.AwakeEx(),
        GetService( out this.constructionChangedEventHandler ),
        GetService( out this.manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName )
    );

    this.spatialRelationCheckers = GetComponentsInChildren<SpatialRelationChecker>( true );
    // Checkers are awaited one after another, so UpdateIsFulfilled later reaches only initialized
    // checkers.
    for( var i = 0; i < this.spatialRelationCheckers.Length; i++ )
      yield return WaitForServiceToAwake( this.spatialRelationCheckers[i] );
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();
    this.constructionChangedEventHandler.AfterBrickGraphUpdated += ConstructionChangedEventHandler_AfterBrickGraphUpdated;
    manipulatedBrickMetaBinding.DataChanged += ManipulatedBrickMetaBinding_DataChanged;
    // Forces one evaluation in the first LateUpdate after enabling.
    dirty = true;
  }

  protected override void OnDisableEx()
  {
    base.OnDisableEx();
    if( this.constructionChangedEventHandler != null )
    {
      this.constructionChangedEventHandler.AfterBrickGraphUpdated -= ConstructionChangedEventHandler_AfterBrickGraphUpdated;
    }
    manipulatedBrickMetaBinding.DataChanged -= ManipulatedBrickMetaBinding_DataChanged;
  }

  private void ManipulatedBrickMetaBinding_DataChanged( BrickHandlerMeta before, BrickHandlerMeta after )
  {
    // Only a change of Valid marks the result stale; other data changes are ignored.
    if( before.Valid != after.Valid) dirty = true;
  }

  private void ConstructionChangedEventHandler_AfterBrickGraphUpdated( ConstructionSpot constructionSpot )
  {
    dirty = true;
  }

  /// <summary>
  /// Coalesces all events from this frame into a single evaluation; clearing the flag first lets
  /// events raised during evaluation schedule another pass.
  /// </summary>
  private void LateUpdate()
  {
    if( !dirty )
      return;

    dirty = false;

    UpdateAchieved();
  }

  public override void UpdateAchieved()
  {
    base.UpdateAchieved();

    if( !this.ShouldUpdateAchieved )
      return;

    // Each checker recomputes its state before IsFulfilled is read.
    spatialRelationCheckers.ForEach( x => x.UpdateIsFulfilled() );
    var satisfied = spatialRelationCheckers.All( x => x.IsFulfilled );

    // While the binding is bound and valid, a satisfied result keeps the previous Achieved; only
    // failure is written.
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
