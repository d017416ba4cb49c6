/*
 * Registers a component as a service provider with Injection while it is active and answers
 * lookups by searching its own GameObject and descendants. Awake and OnEnableEx add it,
 * OnDisableEx and OnDestroyEx remove it, and the edit-mode callbacks do the same outside play
 * mode. A lookup gives null when the provider is destroyed, disabled, inactive in the hierarchy or
 * refused by IsProviderValid. With no name it returns the first component of the type; with a name
 * it returns the first one that passes Injection.HasName and is not the injection target.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    [DefaultExecutionOrder(-700)]
    public abstract class ATopDownServicesProvider : InitializationBehaviour, IServicesProvider, IEditorCallbackReceiver
    {
        /// <summary>
        /// Hook for subclasses to refuse a request before any search runs; the default accepts
        /// every request.
        /// </summary>
        protected virtual bool IsProviderValid(Transform current, Type type, string name, Component injectionTarget, bool injectDisabled)
        {
            return true;
        }
        
        Component IServicesProvider.GetService(Transform current, Type type, string name, Component injectionTarget, bool injectDisabled)
        {
            // The this == null test uses Unity's overloaded equality, so a destroyed provider
            // still in the list answers null.
            if (this == null || enabled == false || gameObject == null || gameObject.activeInHierarchy == false || IsProviderValid(current, type, name, injectionTarget, injectDisabled) == false)
            {
                return null;
            }

            if (string.IsNullOrEmpty(name))
            {
                return GetComponentInChildren(type, injectDisabled);
            }
            else
            {
                var components = GetComponentsInChildren(type, injectDisabled);
                foreach (var c in components)
                {
                    // Skipping injectionTarget keeps a named lookup from handing a component back
                    // to itself.
                    if (Injection.HasName(c, name) == false || c == injectionTarget)
                    {
                        continue;
                    }

                    return c;
                }
            }

            return null;
        }

        protected override void Awake()
        {
            base.Awake();
            
            Injection.AddProvider(this);
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            
            Injection.RemoveProvider(this);
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            Injection.AddProvider(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            
            Injection.RemoveProvider(this);
        }

        public virtual void InitializeEditMode()
        {
            Injection.AddProvider(this);
        }

        public virtual void DeInitializeEditMode()
        {
            Injection.RemoveProvider(this);
        }
    }
}
