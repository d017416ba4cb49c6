/*
 * Static registry that resolves a requested type to a component. Get starts from the caller's
 * transform or its parent, checks the registered singletons first by assignable type and name,
 * then asks each registered provider in list order and returns the first non-null answer.
 * Providers add and remove themselves as they are enabled and disabled, and any provider found to
 * be null during a search is pruned. HasName defines the name matching that the singleton check
 * and the providers share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class Injection
    {
        public const bool Previewing = false;
        
        /// <summary>
        /// The bottom-up provider sits at index 0 from startup, so the caller's parents are
        /// searched before providers added later.
        /// </summary>
        private static readonly List<IServicesProvider> serviceProviders = new List<IServicesProvider>
        {
            new BottomUpServicesProvider(),
        };

        private static readonly List<Component> singletons = new List<Component>();

        internal static List<IServicesProvider> RegisteredServiceProviders => serviceProviders;

        public static void AddProvider(IServicesProvider provider)
        {
            serviceProviders.AddDistinct(provider);
        }

        public static void RemoveProvider(IServicesProvider provider)
        {
            serviceProviders.Remove(provider);
        }

        /// <summary>
        /// The duplicate check compares exact types, so a base type and its subclass can both
        /// register; a second instance of a type logs an error and is not added.
        /// </summary>
        public static void AddSingleton(Component singletonService)
        {
            var singletonType = singletonService.GetType();
            for (var i = 0; i < singletons.Count; i++)
            {
                var singleton = singletons[i];
                if (singleton.GetType() == singletonType)
                {
                    var go = singleton.gameObject;
                    Debug.LogError("There is already a singleton service of type " + singletonType + " on "+go.name, go);
                    return;
                }
            }
            singletons.Add(singletonService);
        }

        public static void RemoveSingleton(Component singletonService)
        {
            singletons.Remove(singletonService);
        }

        public static void Get<T>(out T service, Component baseComponent, string name = null, bool startAtParent = false)
        {
            service = Get<T>(baseComponent, name, startAtParent);
        }

        public static T Get<T>(Component baseComponent, string name = null, bool startAtParent = false)
        {
            // A null result casts to null when T is a reference or interface type.
            return (T) Get(baseComponent, typeof(T), name, startAtParent);
        }

        public static object Get(Component baseComponent, Type type, string name = null, bool startAtParent = false)
        {
            var transform = baseComponent == null ? null : baseComponent.transform;
            if (startAtParent)
            {
                // startAtParent skips the caller's own object, so a service of the caller's own
                // type can be found on an ancestor.
                transform = transform.parent;
            }

            return SearchUpwardsInHierarchy(transform, type, name, baseComponent);
        }

        private static Component SearchUpwardsInHierarchy(Transform transform, Type type, string name, Component injectionTarget)
        {
            // start with registered singletons
            try
            {
                for (var i = 0; i < singletons.Count; i++)
                {
                    var singleton = singletons[i];
                    // IsAssignableFrom lets a request for a base type or interface return the
                    // first registered singleton that implements it, ahead of any provider.
                    if (type.IsAssignableFrom(singleton.GetType()) &&
                        HasName(singleton, name))
                    {
                        return singleton;
                    }
                }
            }
            finally
            {
            }

            try
            {
                var current = transform;
                for (int i = 0; i < serviceProviders.Count; i++)
                {
                    var provider = serviceProviders[i];
                    // Null entries are removed and the index is stepped back so the entry that
                    // shifts into this slot is not skipped.
                    if (provider.IsNull() == false)
                    {
                        // injectDisabled is passed as true, so providers also return components on
                        // inactive objects.
                        var result = provider.GetService(current, type, name, injectionTarget, true);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        serviceProviders.RemoveAt(i);
                        i--;
                    }
                }

                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// An empty name matches anything; an IServiceName compares its InjectName; a non-component
        /// object matches; any other component compares its GameObject's name. Example: name
        /// "Audio" matches a component on a GameObject called "Audio".
        /// </summary>
        public static bool HasName(object service, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }

            if (service is IServiceName serviceName)
            {
                return serviceName.InjectName == name;
            }

            var serviceComponent = service as Component;
            if (serviceComponent == null)
            {
                return true;
            }

            return serviceComponent.gameObject.name == name;
        }
    }
}
