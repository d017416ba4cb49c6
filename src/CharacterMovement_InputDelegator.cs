using System;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using UnityEngine;

/// <summary>
/// Reads the character move stick of the first Rewired player each frame while registered and
/// reports it, in camera space, when it is not at rest.
/// </summary>
public class CharacterMovement_InputDelegator : AInputDelegator_Rewired
{
  [SerializeField] private string horizontalAction = "Horizontal";
  [SerializeField] private string verticalAction = "Vertical";

  public event Action<Vector2, ICharacterController.InputVectorSpace> Move;

  private void Update()
  {
    if( !IsRegistered || Player == null )
      return;

    var value = Player.GetAxis2D( horizontalAction, verticalAction );
    if( value != Vector2.zero )
      Move?.Invoke( value, ICharacterController.InputVectorSpace.Camera );
  }
}
