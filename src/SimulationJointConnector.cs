/*
 * Merges this object's physics into a cluster owned by another body when the simulation starts.
 * InitSimulation finds the cluster above connectedSimulatedBody, moves each Joint here onto the
 * cluster's rigidbody, and folds this Rigidbody's mass, drag and inertia into it. It then renames
 * this object and reparents it under that body. While the component is enabled it is registered
 * with ConsistentServicesStepper, and each consistent update marks the cluster as needing a
 * resolve. PhysicsUpdate depends on InitSimulation having run first, because cluster is only
 * assigned there. In the editor, OnValidate keeps connectedBody's connector field pointing back
 * here.
 */
using System;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.MRBPhysics;
using UnityEngine;
using Math = System.Math;

[ExecuteAlways]
public class SimulationJointConnector : InitializationBehaviour, IConsistentService
{
    [SerializeField] private SimulationJointConnectedBody connectedBody;
    public SimulationJointConnectedBody ConnectedBody => connectedBody;
    [SerializeField, HideInInspector]
    public SimulationJointConnectedBody connectedSimulatedBody;

    private Cluster cluster;
    
    /// <summary>
    /// Reports 21 as its Order, the same value WheelInitializer uses.
    /// </summary>
    public int Order => 21;

    public Action InitializeSimulation => InitSimulation;

    /// <summary>
    /// Returns null, so this service supplies no callback for that phase.
    /// </summary>
    public Action BeforePhysics2D => null;
    
    public Action UpdateConsistent => PhysicsUpdate;

    private void PhysicsUpdate()
    {
        cluster.NeedsResolve = true;
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        ConsistentServicesStepper.RegisterConsistentService(this);
    }
    
    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        ConsistentServicesStepper.UnRegisterConsistentService(this);
    }

    private void InitSimulation()
    {
        
        // GetComponentInParent searches connectedSimulatedBody and then its ancestors for a
        // ClusterRootBinding. If none is found, reading Data throws.
        cluster = connectedSimulatedBody.GetComponentInParent<ClusterRootBinding>().Data;
        cluster.clusterType = ClusterType.ConnectedToOtherRigidbody;

        MoveAllJointsToCluster(cluster);
        MoveRigidbodyToCluster(cluster);
        // Reads the parent's name before SetParentKeepScale below changes the parent. For
        // example, parent "Car" and this "Axle" give "Car_Axle".
        name = transform.parent.name + "_" + this.name;
        transform.SetParentKeepScale(connectedSimulatedBody.transform);
    }

    /// <summary>
    /// Mass and inertia tensor are added together: masses 10 and 2 give 12, and tensors (1,1,1) and
    /// (0.5,0.5,0.5) give (1.5,1.5,1.5). Drag and angularDrag are not combined; they are replaced
    /// by this body's values. The Rigidbody here is then destroyed, which Unity carries out at the
    /// end of the frame.
    /// </summary>
    private void MoveRigidbodyToCluster(Cluster cluster)
    {
        var thisRigidbody = GetComponent<Rigidbody>();
        
        var combinedMasses = cluster.Rigidbody.mass + thisRigidbody.mass;
        cluster.Rigidbody.mass = combinedMasses;
        cluster.Rigidbody.angularDrag = thisRigidbody.angularDrag;
        cluster.Rigidbody.drag = thisRigidbody.drag;
        cluster.Rigidbody.inertiaTensor += thisRigidbody.inertiaTensor;
        
        Destroy(thisRigidbody);
    }

    /// <summary>
    /// Every Joint on this GameObject is handled, whatever its subtype. GetComponents returns an
    /// array, so destroying joints inside the loop does not disturb the iteration.
    /// </summary>
    private void MoveAllJointsToCluster(Cluster cluster)
    {
        foreach (var joint in GetComponents<Joint>())
        {
            MoveJointToCluster(joint, cluster);
        }
    }

    /// <summary>
    /// AddComponent with the runtime type makes the new joint the same class as the old one, which
    /// is what lets the as-casts in CopyJointPropertiesToNewJoint succeed. The old joint is
    /// destroyed only after its settings have been copied.
    /// </summary>
    private void MoveJointToCluster(Joint joint, Cluster cluster)
    {
        var newJoint = (Joint)cluster.Rigidbody.gameObject.AddComponent(joint.GetType());
        CopyJointPropertiesToNewJoint(joint, newJoint);
        Destroy(joint);
    }

    /// <summary>
    /// Base Joint settings are copied first. Then one type-specific copy runs for HingeJoint,
    /// ConfigurableJoint, SpringJoint, FixedJoint or CharacterJoint; any other Joint subclass keeps
    /// only the base settings.
    /// </summary>
    private static void CopyJointPropertiesToNewJoint(Joint joint, Joint newJoint)
    {
        CopyJointProperties(joint, newJoint);

        if (joint is HingeJoint hingeJoint)
        {
            CopyHingeJointProperties(hingeJoint, newJoint as HingeJoint);
        }
        else if(joint is ConfigurableJoint configJoint)
        {
            CopyConfigurableJointProperties(configJoint, newJoint as ConfigurableJoint);
        }
        else if(joint is SpringJoint springJoint)
        {
            CopySpringJointProperties(springJoint, newJoint as SpringJoint);
        }
        else if(joint is FixedJoint fixedJoint)
        {
            CopyFixedJointProperties(fixedJoint, newJoint as FixedJoint);
        }
        else if(joint is CharacterJoint characterJoint)
        {
            CopyCharacterJointProperties(characterJoint, newJoint as CharacterJoint);
        }
    }

    private static void CopyJointProperties(Joint joint, Joint newJoint)
    {
        newJoint.connectedBody = joint.connectedBody;
        newJoint.connectedArticulationBody = joint.connectedArticulationBody;
        // Axis and anchor are local to their own transform, so they pass through world space to
        // keep the same world direction and point. For example, anchor (0,0,1) on an unrotated,
        // unscaled object at world (5,0,0) becomes (5,0,1) on an unrotated, unscaled cluster
        // object at the origin.
        newJoint.axis = newJoint.transform.InverseTransformDirection(joint.transform.TransformDirection(joint.axis));
        newJoint.anchor = newJoint.transform.InverseTransformPoint(joint.transform.TransformPoint(joint.anchor));
        // connectedAnchor is copied as is, because it is expressed relative to the connected body,
        // and that body does not change.
        newJoint.connectedAnchor = joint.connectedAnchor;
        newJoint.breakForce = joint.breakForce;
        newJoint.breakTorque = joint.breakTorque;
        newJoint.enableCollision = joint.enableCollision;
        newJoint.enablePreprocessing = joint.enablePreprocessing;
        newJoint.massScale = joint.massScale;
        newJoint.connectedMassScale = joint.connectedMassScale;
    }

    private static void CopyHingeJointProperties(HingeJoint joint, HingeJoint newJoint)
    {
        newJoint.motor = joint.motor;
        newJoint.limits = joint.limits;
        newJoint.spring = joint.spring;
        newJoint.useMotor = joint.useMotor;
        newJoint.useLimits = joint.useLimits;
        newJoint.useSpring = joint.useSpring;
    }
    
    private static void CopyConfigurableJointProperties(ConfigurableJoint joint, ConfigurableJoint newJoint)
    {
        newJoint.projectionAngle = joint.projectionAngle;
        newJoint.projectionDistance = joint.projectionDistance;
        newJoint.projectionMode = joint.projectionMode;
        newJoint.slerpDrive = joint.slerpDrive;
        newJoint.angularYZDrive = joint.angularYZDrive;
        newJoint.angularXDrive = joint.angularXDrive;
        newJoint.rotationDriveMode = joint.rotationDriveMode;
        newJoint.targetAngularVelocity = joint.targetAngularVelocity;
        newJoint.targetRotation = joint.targetRotation;
        newJoint.zDrive = joint.zDrive;
        newJoint.yDrive = joint.yDrive;
        newJoint.xDrive = joint.xDrive;
        newJoint.targetVelocity = joint.targetVelocity;
        newJoint.targetPosition = joint.targetPosition;
        newJoint.angularZLimit = joint.angularZLimit;
        newJoint.angularYLimit = joint.angularYLimit;
        newJoint.highAngularXLimit = joint.highAngularXLimit;
        newJoint.lowAngularXLimit = joint.lowAngularXLimit;
        newJoint.linearLimit = joint.linearLimit;
        newJoint.angularYZLimitSpring = joint.angularYZLimitSpring;
        newJoint.angularXLimitSpring = joint.angularXLimitSpring;
        newJoint.linearLimitSpring = joint.linearLimitSpring;
        newJoint.angularZMotion = joint.angularZMotion;
        newJoint.angularYMotion = joint.angularYMotion;
        newJoint.angularXMotion = joint.angularXMotion;
        newJoint.zMotion = joint.zMotion;
        newJoint.yMotion = joint.yMotion;
        newJoint.xMotion = joint.xMotion;
        newJoint.secondaryAxis = joint.secondaryAxis;
        newJoint.configuredInWorldSpace = joint.configuredInWorldSpace;
        newJoint.swapBodies = joint.swapBodies;
    }
    
    private static void CopySpringJointProperties(SpringJoint joint, SpringJoint newJoint)
    {
        newJoint.spring = joint.spring;
        newJoint.damper = joint.damper;
        newJoint.minDistance = joint.minDistance;
        newJoint.maxDistance = joint.maxDistance;
        newJoint.tolerance = joint.tolerance;
    }
    
    /// <summary>
    /// FixedJoint gets nothing beyond the base Joint settings.
    /// </summary>
    private static void CopyFixedJointProperties(FixedJoint joint, FixedJoint newJoint)
    {
    }
    
    private static void CopyCharacterJointProperties(CharacterJoint joint, CharacterJoint newJoint)
    {
        newJoint.swingAxis = joint.swingAxis;
        newJoint.twistLimitSpring = joint.twistLimitSpring;
        newJoint.swingLimitSpring = joint.swingLimitSpring;
        newJoint.lowTwistLimit = joint.lowTwistLimit;
        newJoint.highTwistLimit = joint.highTwistLimit;
        newJoint.swing1Limit = joint.swing1Limit;
        newJoint.swing2Limit = joint.swing2Limit;
        newJoint.enableProjection = joint.enableProjection;
        newJoint.projectionDistance = joint.projectionDistance;
        newJoint.projectionAngle = joint.projectionAngle;
    }
    
    private void OnValidate()
    {
        // The back-link is written only outside play mode and only while connectedBody is set.
        // Clearing connectedBody leaves the old body's connector unchanged.
        if (Application.isPlaying)
        {
            return;
        }

        if (ConnectedBody == null)
        {
            return;
        }
        
        ConnectedBody.connector = this;
    }
}
