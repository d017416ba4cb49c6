/*
 * An initialization behaviour that declares no members and adds nothing to its base class.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using Shapes;
using UnityEngine;

public class PS5MainStoryActivityHandler : InitializationBehaviour
{
    
}
