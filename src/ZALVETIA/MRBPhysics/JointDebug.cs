/*
 * A debug component that declares no members beyond InitializationBehaviour.
 */
using ZALVETIA.Essentials;
using UnityEngine;

// ReSharper disable Unity.PreferAddressByIdToGraphicsParams

namespace ZALVETIA.MRBPhysics
{
    public class JointDebug : InitializationBehaviour
    {
        
    }
}
