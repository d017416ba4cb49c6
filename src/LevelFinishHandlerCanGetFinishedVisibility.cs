using ZALVETIA.GameSDK;
using ZALVETIA.Essentials;
using UnityEngine;

public class LevelFinishHandlerCanGetFinishedVisibility : Visibility<LevelFinishHandler>
{
  protected override void OnServiceChanged()
  {
    base.OnServiceChanged();
    UpdateVisibility();
  }

  private void LateUpdate()
  {
    UpdateVisibility();
  }

  private void UpdateVisibility()
  {
    // Requires registered criteria, a finishable level, and no manipulation lock held by
    // BrickMoving_InputDelegator; evaluated every frame and on service change.
    SetVisible( Source.FinishCriterias.Count > 0 && Source.CanFinishLevel && !ElementManipulationLock.IsLockedBy( typeof( BrickMoving_InputDelegator ) ) );
  }
}
