/*
 * Compares the number of counted bricks on the construction spot against a configured minimum or
 * maximum. Brick graph updates and validity flips of the manipulated brick meta set a dirty flag,
 * and LateUpdate evaluates once per frame. The UI prefab instance is given the configured count as
 * text.
 */
using System.Collections;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

public class FinishCriteria_ValidBrickCount : ALevelFinishCriteria
{
  [SerializeField] private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

  /// <summary>
  /// Min requires at least count bricks; Max allows at most count.
  /// </summary>
  public enum MinMaxEnum
  {
    Min, Max
  }

  [SerializeField] private int count = 1;

  [SerializeField] private MinMaxEnum minMax = default;

  [Injected] private IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;

  [Injected] private ConstructionSpot constructionSpot;

  [Injected] ConstructionChangedEventHandler constructionChangedEventHandler;

  private bool dirty;

  /// <summary>
  /// Services must be resolved before OnEnableEx subscribes to them.
  /// </summary>
  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
        base.AwakeEx(),
        GetService( out this.constructionChangedEventHandler ),
        GetService( out this.constructionSpot ),
        GetService( out this.manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName )
    );
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();
    constructionChangedEventHandler.AfterBrickGraphUpdated += ConstructionChangedEventHandler_AfterBrickGraphUpdated;
    manipulatedBrickMetaBinding.DataChanged += ManipulatedBrickMetaBinding_DataChanged;
    // Forces an evaluation in the first LateUpdate after enabling.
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
    // Only a change of Valid marks the count stale.
    if( before.Valid != after.Valid ) dirty = true;
  }

  private void ConstructionChangedEventHandler_AfterBrickGraphUpdated( ConstructionSpot constructionSpot )
  {
    dirty = true;
  }

  public override GameObject UiPrefabInstance
  {
    get
    {
      using( Initializer.Lock() )
      {
        var instance = base.UiPrefabInstance;
        // Writes the configured count into a string binding named CountTextBinding on the
        // instance, when one is found; otherwise the instance is returned unchanged.
        Injection.Get( out RootBinding<string> countText, instance.transform, "CountTextBinding" );

        if( countText != null ) countText.SetImmediate( count.ToString() );

        return instance;
      }
    }
  }

  private void LateUpdate()
  {
    if( !dirty )
      return;

    // Cleared before evaluating, so events raised during evaluation schedule another pass.
    dirty = false;

    UpdateAchieved();
  }

  public override void UpdateAchieved()
  {
    base.UpdateAchieved();

    if( !this.ShouldUpdateAchieved )
      return;

    // Takes one brick off the tally while the binding is bound and valid, e.g. 4 qualifying bricks
    // give curCount 3.
    var ignoreCount = this.manipulatedBrickMetaBinding.IsBound && this.manipulatedBrickMetaBinding.Data.Valid ? -1 : 0;
    // Anchors, inactive bricks and non-modifiable level bricks are not counted.
    var curCount = constructionSpot.ActiveBricks.Count( x => !x.IsAnchor && x.IsBrickActive && x.Source != Brick.BrickSource.LevelBrick_NonModifiable ) + ignoreCount;
    var fulfilled = false;

    switch( this.minMax )
    {
      case MinMaxEnum.Min:
        // With count 3: Min is fulfilled by 3 or more, Max by 3 or fewer, so 4 fails Max.
        fulfilled = curCount >= this.count;
        break;
      case MinMaxEnum.Max:
        fulfilled = curCount <= this.count;
        break;
      // An unknown mode leaves fulfilled false.
      default:
        break;
    }

    // While the binding is bound and valid, a fulfilled count keeps the previous Achieved; only
    // failure is written.
    if( this.manipulatedBrickMetaBinding.IsBound && manipulatedBrickMetaBinding.Data.Valid )
    {
      if( !fulfilled )
        this.Achieved = false;
    }
    else
    {
      this.Achieved = fulfilled;
    }
  }
}
