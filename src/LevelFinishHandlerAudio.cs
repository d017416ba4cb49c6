/*
 * Plays a sound when a finish criterion reports it became achieved, using the all-objectives sound
 * when the level can then finish. Sounds are muted for the frame of and the frame after enabling
 * or any observed layer state transition, and play only while the Diorama layer is in
 * ConstructionSpot and the criterion's context matches the current ConstructionSpot mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK.Audio;
using UnityEngine;

public class LevelFinishHandlerAudio : InitializationBehaviour
{
  [SerializeField] private string objectiveCompleteAudioId = "ObjectiveCompleted";
  [SerializeField] private string finishableAudioId = "AllObjectivesCompleted";
  [SerializeField] private string audioEventHandlerName = "";

  [Injected] private IAudioEventHandler audioEventHandler;
  [Injected] private LevelFinishHandler levelFinishHandler;
  [Injected] private StateManager stateManager;

  /// <summary>
  /// Frame of the most recent enable or observed transition, used to mute follow-up events.
  /// </summary>
  private int changedFrameCnt = 0;

  LayerStateTransition simulateModeTransition = LayerStateTransition.FromAnyToSpecific( new LayerState( "ConstructionSpot", "SimulateMode" ) );
  LayerStateTransition buildModeTransition = LayerStateTransition.FromAnyToSpecific( new LayerState( "ConstructionSpot", "BuildMode" ) );
  LayerStateTransition constructionSpotTransition = LayerStateTransition.FromAnyToSpecific( new LayerState( "Diorama", "ConstructionSpot" ) );
  LayerStateTransition fromScreensTransition = new LayerStateTransition( "Screens", LayerStateTransition.StateSelector.Set, LayerStateTransition.StateSelector.Reset, "", "" );

  /// <summary>
  /// Layers passed to the state manager so the listener hears transitions on them.
  /// </summary>
  private IEnumerable<string> ObservedLayers =>
      simulateModeTransition.Layer.Yield()
      .Append( buildModeTransition.Layer )
      .Append( constructionSpotTransition.Layer )
      .Append( fromScreensTransition.Layer );

  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
           base.AwakeEx(),
           GetService( out this.stateManager ),
           GetService( out this.audioEventHandler, this.audioEventHandlerName ),
           GetService( out this.levelFinishHandler )
       );
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();

    // Enabling counts as a transition, so events in the first frames are muted.
    this.changedFrameCnt = Time.frameCount;

    StateManager.AddListener( this.StateManager_LayerStateChanged, ObservedLayers, this.stateManager );
    this.levelFinishHandler.AchievedChanged += LevelFinishHandler_AchievedChanged;
  }

  protected override void OnDisableEx()
  {
    base.OnDisableEx();
    StateManager.RemoveListener( this.StateManager_LayerStateChanged );
    this.levelFinishHandler.AchievedChanged -= LevelFinishHandler_AchievedChanged;
  }

  private void StateManager_LayerStateChanged( StateManager a, LayerStateTransition transition )
  {
    // Only these four transitions reset the mute window; other transitions on the observed layers
    // are ignored.
    if( transition == constructionSpotTransition || transition == simulateModeTransition || transition == buildModeTransition || transition == fromScreensTransition )
    {
      changedFrameCnt = Time.frameCount;
    }
  }

  private void LevelFinishHandler_AchievedChanged( ILevelFinishCriteria obj )
  {
    // E.g. a transition at frame 100 mutes events at frames 100 and 101; frame 102 plays.
    if( Time.frameCount <= changedFrameCnt + 1 )
      return;

    if( !StateManager.IsSet( "Screens", "", this.stateManager ) )
      return;

    // No sound unless the Diorama layer is in the ConstructionSpot state.
    if( !StateManager.IsSet( "Diorama", "ConstructionSpot", this.stateManager ) )
      return;

    // BuildMode and SimulateMode criteria need the matching ConstructionSpot state; any other
    // context skips this check.
    switch( obj.Context )
    {
      case LevelFinishCriteriaContext.BuildMode:
        if( !StateManager.IsSet( "ConstructionSpot", "BuildMode", this.stateManager ) )
          return;
        break;
      case LevelFinishCriteriaContext.SimulateMode:
        if( !StateManager.IsSet( "ConstructionSpot", "SimulateMode", this.stateManager ) )
          return;
        break;
    }

    // Losing a criterion plays nothing; only gaining one does.
    if( obj.Achieved )
    {
      if( this.levelFinishHandler.CanFinishLevel )
      {
        // A blank finishable id falls back to the single-objective sound.
        this.audioEventHandler.Play( string.IsNullOrWhiteSpace( this.finishableAudioId ) ? this.objectiveCompleteAudioId : this.finishableAudioId );
      }
      else
      {
        this.audioEventHandler.Play( this.objectiveCompleteAudioId );
      }
    }
  }
}
