/*
 * Adds initialization helpers to IInitializingBehaviour by treating it as an IYield whose Done
 * state means initialized.
 */
using System;

using ZALVETIA.Essentials.Coroutines.CustomCoroutines;

namespace ZALVETIA.Essentials
{
    public static class IInitializingBehaviourExtensions
    {
        public static void WhenInitialized(this IInitializingBehaviour behaviour, Action<IYield> action)
        {
            // The behaviour itself is passed as the yield whose finish is awaited.
            IYieldExtensions.WhenFinished(behaviour, action);
        }

        public static bool IsInitialized(this IInitializingBehaviour behaviour)
        {
            // A null behaviour counts as not initialized instead of throwing.
            if (behaviour == null)
                return false;

            return behaviour.State == YieldState.Done;
        }
    }
}
