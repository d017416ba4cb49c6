/*
 * Each frame, the object is visible unless BrickMoving_InputDelegator holds the element
 * manipulation lock.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

public class LevelFinishHandler_AllNonSimulateRequirementsMetVisibility : Visibility<LevelFinishHandler>
{
  void LateUpdate()
  {
    SetVisible( !ElementManipulationLock.IsLockedBy( typeof( BrickMoving_InputDelegator ) ) );
  }
}
