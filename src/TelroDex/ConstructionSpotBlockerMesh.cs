/*
 * An empty component that also runs in edit mode, adding nothing to its base class.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    [ExecuteInEditMode]
    public class ConstructionSpotBlockerMesh : InitializationBehaviour
    {

    }
}
