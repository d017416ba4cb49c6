/*
 * Runs prepare, move and after-move in order each frame from Update, without a rigidbody.
 */
using UnityEngine;

public class FrictionCharacterController_Update : AFrictionCharacterController
{
    private void Update()
    {
        PrepareMovement(Time.deltaTime, false);
        Move();
        AfterMovement();
    }
}
