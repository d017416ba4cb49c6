using UnityEngine;

/// <summary>
/// A character moved on the ground plane by a move input; velocities are on XZ.
/// </summary>
public interface ICharacterController
{
    public enum InputVectorSpace
    {
        World,
        Camera
    }

    Vector2 Velocity { get; }
    Vector2 LastVelocity { get; }
    Vector2 DesiredVelocity { get; }
    Vector2 LocalInputDirection { get; }

    /// <summary>
    /// Sets the move input for the next movement step. With clampToUnitLength the input is
    /// limited to length 1, otherwise it is used as given.
    /// </summary>
    void SetMoveInput(Vector2 input, bool clampToUnitLength, InputVectorSpace space);
}
