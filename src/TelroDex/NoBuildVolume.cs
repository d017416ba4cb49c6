/*
 * On each enable it finds the construction spot above it, inactive ones included, and adds its
 * grid bounds to that spot's registry. On disable it removes them again. The registry is kept in a
 * field, so disable removes from the registry that enable used.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex
{
    /// <summary>
    /// A volume nothing may be built into, registered with its construction spot while enabled.
    /// </summary>
    [RequireComponent(typeof(TransformLegoGridBounds))]
    public class NoBuildVolume : InitializationBehaviour
    {
        NoBuildVolumeRegistry registry;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            var constructionSpot = GetComponentInParent<ConstructionSpot>(true);
            // When no spot is found, registry stays null and nothing is registered or removed.
            registry = constructionSpot != null ? constructionSpot.NoBuildVolumeRegistry : null;
            if (registry != null)
                registry.AddDistinct(GetComponent<TransformLegoGridBounds>());
        }

        protected override void OnDisableEx()
        {
            if (registry != null)
                registry.Remove(GetComponent<TransformLegoGridBounds>());
            registry = null;
            base.OnDisableEx();
        }
    }
}
