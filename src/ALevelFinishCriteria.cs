using System;
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// Base of the level goals: registers with the LevelFinishHandler while enabled and reports
/// changes of Achieved.
/// </summary>
public abstract class ALevelFinishCriteria : InitializationBehaviour, ILevelFinishCriteria
{
  [SerializeField] private bool mandatory = true;
  [SerializeField] private LevelFinishCriteriaContext context = LevelFinishCriteriaContext.BuildMode;
  [SerializeField] private GameObject uiPrefab = default;

  [Injected] private LevelFinishHandler levelFinishHandler;

  private bool achieved;

  public event Action<IDependencyObject> AchievedChanged;

  public bool Mandatory => mandatory;

  public LevelFinishCriteriaContext Context => context;

  /// <summary>
  /// Setting a different value marks the criterion changed, so the handler checks the finish
  /// again.
  /// </summary>
  public bool Achieved
  {
    get => achieved;
    protected set
    {
      if( achieved == value )
        return;

      achieved = value;
      AchievedChanged?.Invoke( this );
      SetChanged();
    }
  }

  /// <summary>
  /// False once everything was finished and criteria may no longer be unset (the simulation has
  /// started), so a finished level stays finished.
  /// </summary>
  protected bool ShouldUpdateAchieved => levelFinishHandler == null || !( levelFinishHandler.AllCriteriaMet && !levelFinishHandler.MayUnsetCriteriaWhenAllFinished );

  /// <summary>
  /// A new instance of the criterion's UI prefab.
  /// </summary>
  public virtual GameObject UiPrefabInstance => GameObjectHelper.Instantiate( uiPrefab, null, name: uiPrefab.name );

  protected override IEnumerable AwakeEx()
  {
    yield return InitializationBehaviour.WaitAll(
        base.AwakeEx(),
        GetService( out this.levelFinishHandler )
    );
  }

  protected override void OnEnableEx()
  {
    base.OnEnableEx();
    this.levelFinishHandler.Register( this );
  }

  protected override void OnDisableEx()
  {
    base.OnDisableEx();
    if( this.levelFinishHandler != null )
      this.levelFinishHandler.Unregister( this );
  }

  public virtual void UpdateAchieved()
  {
  }
}
