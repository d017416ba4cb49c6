/*
 * Exposes a Unity object reference and whether that reference is valid.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public interface IPlatformDependentReference
    {
        UnityEngine.Object ObjectReference { get; }
        bool Valid { get; }
    }
}
