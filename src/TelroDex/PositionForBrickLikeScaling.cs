/*
 * Empty InitializationBehaviour that Unity also runs in edit mode.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    [ExecuteInEditMode]
    public class PositionForBrickLikeScaling : InitializationBehaviour
    {
    }
}
