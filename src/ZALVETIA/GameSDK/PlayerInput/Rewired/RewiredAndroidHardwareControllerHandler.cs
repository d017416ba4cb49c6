/*
 * Declares a MonoBehaviour component with no fields or behaviour of its own.
 */
using System;
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredAndroidHardwareControllerHandler : MonoBehaviour
    {
    }
}
