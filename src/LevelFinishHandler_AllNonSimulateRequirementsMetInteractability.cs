/*
 * Each frame, the control is interactable unless BrickMoving_InputDelegator holds the element
 * manipulation lock.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

public class LevelFinishHandler_AllNonSimulateRequirementsMetInteractability : Interactability<LevelFinishHandler>
{
  void LateUpdate()
  {
    SetInteractable( !ElementManipulationLock.IsLockedBy( typeof( BrickMoving_InputDelegator ) ) );
  }
}
