/*
 * Answers pen-input queries; IsUsingPen always reports false.
 */
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput
{
    public class DeviceInput : InitializationBehaviour
    {
        public static bool IsUsingPen() { return false; }
    };
}
