/*
 * Holds a back-reference that SimulationJointConnector.OnValidate fills with the connector
 * pointing at this body.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class SimulationJointConnectedBody : InitializationBehaviour
{
    public SimulationJointConnector connector;
}
