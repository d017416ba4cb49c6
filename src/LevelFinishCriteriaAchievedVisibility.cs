/*
 * Shows its object when the bound criterion is achieved; with nothing bound it passes invert to
 * SetVisible.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class LevelFinishCriteriaAchievedVisibility : Visibility<IBinding<ILevelFinishCriteria>>
{
  protected override void OnServiceChanged()
  {
    base.OnServiceChanged();

    if (!Source.IsBound)
    {
      this.SetVisible(invert);
      return;
    }

    this.SetVisible(Source.Data.Achieved );
  }
}
