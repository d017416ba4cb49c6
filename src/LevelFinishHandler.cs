/*
 * Keeps the registered finish criteria and decides when the level is finished. Construction events
 * and criterion changes set a dirty flag, and LateUpdate runs CheckFinish once per frame: every
 * criterion updates its result, then if the level can finish, LevelFinishedContinous fires on each
 * evaluation while LevelFinished and the instruction event fire once. That once-only latch resets
 * on enable, on registration changes and whenever the level stops being finishable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.InstructionMachine;
using UnityEngine;

[DefaultExecutionOrder( 1 )]
public class LevelFinishHandler : SingletonInitializationBehaviour<LevelFinishHandler>
{
  public List<ILevelFinishCriteria> FinishCriterias { get; } = new List<ILevelFinishCriteria>();

  private bool dirty;
  private bool finishedCalled;

  [Injected] private ConstructionChangedEventHandler constructionChangedEventHandler;

  public event System.Action CriteriaRegistrationsChanged;

  /// <summary>
  /// True when no mandatory criterion is unachieved, which includes having no mandatory criteria at
  /// all.
  /// </summary>
  public bool AllCriteriaMet => !FinishCriterias.Where( x => x.Mandatory ).Any( x => !x.Achieved );

  /// <summary>
  /// Needs at least one mandatory criterion, so an empty or all-optional list never finishes.
  /// </summary>
  public bool CanFinishLevel => FinishCriterias.Count( x => x.Mandatory ) > 0 && AllCriteriaMet;

  /// <summary>
  /// Checks only mandatory ALevelFinishCriteria whose Context is not SimulateMode; other criterion
  /// types are skipped, and with none left the result is true.
  /// </summary>
  public bool AllNonSimulatedCriteriasMet => !FinishCriterias
    .Where( x => {
      if( !x.Mandatory )
        return false;

      if( x is ALevelFinishCriteria finishRequirement )
      {
        return finishRequirement.Context != LevelFinishCriteriaContext.SimulateMode;
      }

      return false;
    } )
    .Any( x => !x.Achieved );

  public bool MayUnsetCriteriaWhenAllFinished => !ConsistentServicesStepper.SimulationStarted;

  public event System.Action<ILevelFinishCriteria> AchievedChanged;

  public event System.Action LevelFinishedContinous;

  public event System.Action LevelFinished;

  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
        base.AwakeEx(),
        GetService( out this.constructionChangedEventHandler )
    );
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();

    // Lets LevelFinished fire again after re-enabling.
    this.finishedCalled = false;

    this.constructionChangedEventHandler.SpotConstructionChanged += ConstructionChangedEventHandler_SpotConstructionChanged;

    // Cancelled and successful translations both mark the state dirty through the same handler.
    this.constructionChangedEventHandler.BrickTranslationCancelled += ConstructionChangedEventHandler_BrickTranslationEnded;
    this.constructionChangedEventHandler.BrickTranslationEndedSuccessfully += ConstructionChangedEventHandler_BrickTranslationEnded;

    this.constructionChangedEventHandler.SavegameLoaded += ConstructionChangedEventHandler_SavegameLoaded;
  }


  protected override void OnDisableEx()
  {
    base.OnDisableEx();

    this.constructionChangedEventHandler.SpotConstructionChanged -= ConstructionChangedEventHandler_SpotConstructionChanged;

    this.constructionChangedEventHandler.BrickTranslationCancelled -= ConstructionChangedEventHandler_BrickTranslationEnded;
    this.constructionChangedEventHandler.BrickTranslationEndedSuccessfully -= ConstructionChangedEventHandler_BrickTranslationEnded;

    this.constructionChangedEventHandler.SavegameLoaded -= ConstructionChangedEventHandler_SavegameLoaded;
  }

  private void ConstructionChangedEventHandler_SpotConstructionChanged( ConstructionSpot constructionSpot )
  {
    dirty = true;
  }

  private void ConstructionChangedEventHandler_SavegameLoaded( ConstructionSpot constructionSpot )
  {
    dirty = true;
  }

  private void ConstructionChangedEventHandler_BrickTranslationEnded( ConstructionSpot constructionSpot, Brick brick )
  {
    dirty = true;
  }


  public void Register( ILevelFinishCriteria criteria )
  {
    // Duplicates are ignored so event handlers are never attached twice.
    if( !this.FinishCriterias.Contains( criteria ) )
    {
      this.FinishCriterias.Add( criteria );
      criteria.Changed += Criteria_Changed;
      criteria.AchievedChanged += Criteria_AchievedChanged;
      // Listeners are notified after the list already holds the new criterion.
      this.CriteriaRegistrationsChanged?.Invoke();
      this.dirty = true;
      this.finishedCalled = false;
      SetChanged();
    }
  }

  public void Unregister( ILevelFinishCriteria criteria )
  {
    // Remove returns false for an unknown criterion, leaving everything unchanged.
    if( this.FinishCriterias.Remove( criteria ) )
    {
      criteria.Changed -= Criteria_Changed;
      criteria.AchievedChanged -= Criteria_AchievedChanged;
      this.CriteriaRegistrationsChanged?.Invoke();
      this.dirty = true;
      this.finishedCalled = false;
      SetChanged();
    }
  }

  private void LateUpdate()
  {
    if( !dirty )
      return;

    dirty = false;

    CheckFinish();
  }

  private void Criteria_AchievedChanged( IDependencyObject criteria )
  {
    // The as cast yields null for a sender that is not an ILevelFinishCriteria.
    AchievedChanged?.Invoke( criteria as ILevelFinishCriteria );
  }

  private void Criteria_Changed( IDependencyObject criteria )
  {
    dirty = true;
    SetChanged();
  }

  private void CheckFinish()
  {
    // Results are refreshed before CanFinishLevel reads them.
    FinishCriterias.ForEach( x => x.UpdateAchieved() );

    if( !CanFinishLevel )
    {
      // Resets the latch so the next time the level becomes finishable LevelFinished fires again.
      finishedCalled = false;
      return;
    }

    LevelFinishedContinous?.Invoke();

    // Fires once per finishable stretch even though evaluation may repeat every frame.
    if( !finishedCalled )
    {
      LevelFinished?.Invoke();
      InstructionMachine.FireInstructionEvent("SpotFinishCriteriaDone");
      finishedCalled = true;
    }
    SetChanged();
  }
}
