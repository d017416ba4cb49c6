/*
 * Drives a vehicle body in a fixed direction for a set distance. Awake starts the engine sound and
 * schedules StartMotor after startDelay. After that, the first physics step that finds a Rigidbody
 * among the parents records the start position and starts every wheel's animation. While the motor
 * is closer than stoppingDistance to that start, each step adds a force scaled by wheel count, and
 * optionally by mass, and clamps speed to maxSpeed. Past that distance the motor and all wheels
 * stop.
 */
using UnityEngine;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;

public class BrickMotor : MonoBehaviour
{
    [SerializeField]
    private Vector3 direction;
    [SerializeField]
    private float speedPerWheel;

    [SerializeField]
    private bool applySpeedPerMass;

    [SerializeField]
    private float maxSpeed;

    [SerializeField]
    private float stoppingDistance;

    [SerializeField]
    private float startDelay;

    [SerializeField]
    private string engineSound;

    private Rigidbody parentRigidbody;

    private Vector3 startPosition;
    private bool motorRunning;

    private int wheelCount;
    private BrickVehicleWheel[] vehicleWheels;

    private void Awake()
    {
        AudioController.Play(engineSound, AudioChannelType.Auto);
        // Invoke finds StartMotor by its name, so renaming that method silently breaks the delayed
        // start.
        Invoke("StartMotor", startDelay);
    }

    private void StartMotor()
    {
        motorRunning = true;
    }

    void FixedUpdate()
    {
        if (!motorRunning)
        {
            return;
        }

        if (parentRigidbody == null)
        {

            if (transform.parent != null && transform.parent.parent != null)
                parentRigidbody = transform.GetComponentInParent<Rigidbody>();

            if (parentRigidbody != null)
            {
                // The start position is the motor's position on the step the body is found, not
                // its position at Awake.
                startPosition = transform.position;
                vehicleWheels = parentRigidbody.GetComponentsInChildren<BrickVehicleWheel>();
                wheelCount = vehicleWheels.Length;

                foreach(BrickVehicleWheel vw in vehicleWheels)
                {
                    if (vw != null)
                        vw.Spin();
                }
            }
        }

        if (parentRigidbody == null ||vehicleWheels == null)
            return;

        if ((transform.position - startPosition).magnitude < stoppingDistance)
        {
            // Example: speedPerWheel 2, mass 5 with applySpeedPerMass on, and 4 wheels give a
            // force of 2 * 5 * 4 = 40.
            float force = (applySpeedPerMass ? speedPerWheel * parentRigidbody.mass : speedPerWheel) * wheelCount;
            parentRigidbody.AddForce(this.direction * force);
            parentRigidbody.velocity = Vector3.ClampMagnitude(parentRigidbody.velocity, maxSpeed);
        }
        else
        {
            // With motorRunning false, the early return skips every later step, so the motor never
            // restarts by itself.
            motorRunning = false;
            foreach(BrickVehicleWheel vw in vehicleWheels)
            {
                vw.Stop();
            }
        }
    }
}
