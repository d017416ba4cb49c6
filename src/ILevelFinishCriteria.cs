using System;
using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// One goal of a level, registered with the LevelFinishHandler.
/// </summary>
public interface ILevelFinishCriteria : IDependencyObject
{
  bool Achieved { get; }

  /// <summary>
  /// Only mandatory criteria decide whether the level can be finished.
  /// </summary>
  bool Mandatory { get; }

  LevelFinishCriteriaContext Context { get; }

  GameObject UiPrefabInstance { get; }

  event Action<IDependencyObject> AchievedChanged;

  void UpdateAchieved();
}
