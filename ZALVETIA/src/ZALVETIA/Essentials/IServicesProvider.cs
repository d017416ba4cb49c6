/*
 * Resolves a Component by type and name from a transform, for an injection target.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public interface IServicesProvider
    {
        Component GetService(Transform current, System.Type type, string name, Component injectionTarget, bool injectDisabled = false);
    }
}
