/*
 * Initialization component with no members beyond those of InitializationBehaviour.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameSDK.PS5
{
    public class PS5IntentQueue : InitializationBehaviour
    {
    }
}
