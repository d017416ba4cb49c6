/*
 * While enabled, registers with ConsistentServicesStepper and finds the first WheelCollider and
 * Renderer in this object or its children. InitializeSimulation sets the collider's motor torque
 * to initialMotorTorque. Each consistent update copies the collider's world pose onto the
 * renderer's GameObject.
 */
using System;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

public class WheelInitializer : InitializationBehaviour, IConsistentService
{
    [SerializeField] private float initialMotorTorque;
    
    private WheelCollider wheel;
    private GameObject visual;
    
    public int Order => 21;
    public Action InitializeSimulation => InitSimulation;

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        ConsistentServicesStepper.RegisterConsistentService(this);
        wheel = GetComponentInChildren<WheelCollider>();
        visual = GetComponentInChildren<Renderer>().gameObject;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        ConsistentServicesStepper.UnRegisterConsistentService(this);
    }

    private void InitSimulation()
    {
        wheel.motorTorque = initialMotorTorque;
    }

    public Action BeforePhysics2D { get; }
    public Action UpdateConsistent => UpdatePhysics;

    private void UpdatePhysics()
    {
        wheel.GetWorldPose(out var position, out var rotation);
        visual.transform.position = position;
        // The visual is turned −90° about Z, so pose Euler angles (10, 20, 90) become (10, 20, 0).
        visual.transform.rotation = Quaternion.Euler(rotation.eulerAngles.x, rotation.eulerAngles.y, rotation.eulerAngles.z - 90f);
    }
}
