/*
 * Each frame and on service change, makes the control interactable only when the handler has
 * criteria, the level can finish, and BrickMoving_InputDelegator does not hold the element
 * manipulation lock.
 */
using ZALVETIA.GameSDK;
using ZALVETIA.Essentials;
using UnityEngine;

public class LevelFinishHandlerCanGetFinishedInteractability : Interactability<LevelFinishHandler>
{
  protected override void OnServiceChanged()
  {
    base.OnServiceChanged();
    UpdateInteractability();
  }

  private void LateUpdate()
  {
    UpdateInteractability();
  }

  private void UpdateInteractability()
  {
    SetInteractable( 

      Source.FinishCriterias.Count > 0 &&
      Source.CanFinishLevel &&
      !ElementManipulationLock.IsLockedBy( typeof( BrickMoving_InputDelegator ) )

       );
  }
}
