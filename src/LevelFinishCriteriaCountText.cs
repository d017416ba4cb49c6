/*
 * Shows the bound criterion's AllCount when it implements ILevelFinishCriteriaWithCount;
 * otherwise, including when unbound, it shows "err".
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class LevelFinishCriteriaCountText : UIText<IBinding<ILevelFinishCriteria>>
{
  protected override string GetText()
  {
    if (Source.IsBound && Source.Data is ILevelFinishCriteriaWithCount counter)
    {
      return counter.AllCount.ToString();
    }

    return "err";
  }
}
