using System;
using ZALVETIA.Essentials;
using ZALVETIA.Game;
using Rewired;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    /// <summary>
    /// Has no members.
    /// </summary>
    public class RewiredAndroidHardwareControllerHandler : MonoBehaviour
    {
    }
}
