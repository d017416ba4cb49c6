/*
 * Abstract base that stores its supported types and lets subclasses derive an injection name from
 * an instance.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public abstract class InjectionNameSelector
    {
        protected InjectionNameSelector(params Type[] supportedTypes)
        {
            SupportedTypes = supportedTypes;
        }

        public Type[] SupportedTypes { get; private set; }

        public abstract string GetName(object instance);
    }
}
