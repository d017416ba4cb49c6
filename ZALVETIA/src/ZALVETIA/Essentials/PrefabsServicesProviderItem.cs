/*
 * Serializable, platform-dependent entry in the PrefabsServicesProvider prefab list.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    [Serializable]
    public class PrefabsServicesProviderItem : APlatformDependentReference
    {
    }
}
