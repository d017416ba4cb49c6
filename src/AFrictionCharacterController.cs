using System;
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// Moves the character on the ground plane: the velocity accelerates towards the move input times
/// the maximum speed and is slowed by friction once the input stops. The input is used for one
/// movement step. Subclasses decide when PrepareMovement, Move and AfterMovement run.
/// </summary>
public abstract class AFrictionCharacterController : InitializationBehaviour, ICharacterController
{
    /// <summary>
    /// Factors applied to the movement settings while a modifier is hooked in.
    /// </summary>
    [Serializable]
    public class AFrictionCharacterControllerSettingsModifier
    {
        [SerializeField] private float _maxSpeedFactor = 1f;
        [SerializeField] private float _accelerationFactor = 1f;
        [SerializeField] private float _frictionFactor = 1f;

        public float MaxSpeedFactor => _maxSpeedFactor;
        public float AccelerationFactor => _accelerationFactor;
        public float FrictionFactor => _frictionFactor;
    }

    [SerializeField] private float maxSpeed = 40f;
    [SerializeField] private float acceleration = 200f;
    [SerializeField] private float friction = 300f;

    /// <summary>
    /// The move input of the next step, on XZ in world space.
    /// </summary>
    private Vector2 moveVector;

    /// <summary>
    /// The input the last movement step used.
    /// </summary>
    private Vector2 stepInput;

    protected Vector2 currentMoveOffset;

    /// <summary>
    /// The last hooked-in modifier wins.
    /// </summary>
    public event Func<AFrictionCharacterControllerSettingsModifier> settingsModifier;

    protected bool Active => isActiveAndEnabled;

    public Vector2 Velocity { get; private set; }
    public Vector2 LastVelocity { get; private set; }
    public Vector2 DesiredVelocity { get; private set; }

    public Vector2 LocalInputDirection
    {
        get
        {
            Vector3 local = transform.InverseTransformDirection(new Vector3(stepInput.x, 0, stepInput.y));
            return new Vector2(local.x, local.z);
        }
    }

    public void SetMoveInput(Vector2 input, bool clampToUnitLength, ICharacterController.InputVectorSpace space)
    {
        if (clampToUnitLength)
        {
            input = Vector2.ClampMagnitude(input, 1f);
        }
        if (space == ICharacterController.InputVectorSpace.Camera && Camera.main != null)
        {
            Vector3 world = Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0) * new Vector3(input.x, 0, input.y);
            input = new Vector2(world.x, world.z);
        }
        moveVector = input;
    }

    /// <summary>
    /// Computes this step's velocity and offset. With a rigidbody the caller moves it by
    /// currentMoveOffset instead of calling Move.
    /// </summary>
    protected void PrepareMovement(float deltaTime, bool useRigidbody)
    {
        currentMoveOffset = Vector2.zero;
        stepInput = moveVector;
        if (!Active)
        {
            return;
        }
        var modifier = settingsModifier?.Invoke();
        float speed = maxSpeed * (modifier?.MaxSpeedFactor ?? 1f);

        DesiredVelocity = stepInput * speed;
        float rate = DesiredVelocity == Vector2.zero
            ? friction * (modifier?.FrictionFactor ?? 1f)
            : acceleration * (modifier?.AccelerationFactor ?? 1f);
        Velocity = Vector2.MoveTowards(Velocity, DesiredVelocity, rate * deltaTime);
        currentMoveOffset = Velocity * deltaTime;
    }

    protected void Move()
    {
        if (currentMoveOffset == Vector2.zero)
        {
            return;
        }
        transform.position += new Vector3(currentMoveOffset.x, 0, currentMoveOffset.y);
        transform.rotation = Quaternion.LookRotation(new Vector3(Velocity.x, 0, Velocity.y), Vector3.up);
    }

    protected void AfterMovement()
    {
        LastVelocity = Velocity;
        moveVector = Vector2.zero;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        Velocity = Vector2.zero;
        DesiredVelocity = Vector2.zero;
        moveVector = Vector2.zero;
        stepInput = Vector2.zero;
    }
}
