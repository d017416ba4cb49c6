/*
 * Provider that Injection creates at startup, searching from the requesting transform up through
 * its parents.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    [DefaultExecutionOrder(-700)]
    public class BottomUpServicesProvider : IServicesProvider
    {
        Component IServicesProvider.GetService(Transform current, Type type, string name, Component injectionTarget, bool injectDisabled)
        {
            if (current == null)
            {
                return null;
            }

            // GetComponentsInParent includes the requesting object itself, and injectDisabled
            // decides whether inactive objects count.
            var result = current.GetComponentsInParent(type, injectDisabled);

            if (string.IsNullOrEmpty(name))
            {
                if (result.Length > 0)
                    return result[0];
                else return null;
            }
            else
            {
                foreach (var component in result)
                {
                    // Same name rule as the top-down providers: a nameless request takes the
                    // nearest match, while a named one skips the injection target.
                    if (Injection.HasName(component, name) == false || component == injectionTarget)
                    {
                        continue;
                    }

                    return component;
                }
            }

            return null;
        }
    }
}
