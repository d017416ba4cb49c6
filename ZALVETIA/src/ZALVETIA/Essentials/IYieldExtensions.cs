/*
 * WhenFinished runs a callback once an IYield is Done or in Error. If it already is, the callback
 * runs at once; otherwise a StateChanged handler checks each state change. The same yield is
 * returned for chaining.
 */
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using System;

namespace ZALVETIA.Essentials
{
    public static class IYieldExtensions
    {
        public static TYield WhenFinished<TYield>(this TYield @yield, Action<TYield> callback)
            where TYield : IYield
        {
            if (IsFinished(@yield))
            {
                callback.Invoke(@yield);
            }
            else
            {
                @yield.StateChanged += x =>
                {
                    if (IsFinished(x))
                    {
                        callback.Invoke((TYield)x);
                    }
                };
            }

            return @yield;
        }

        public static bool IsFinished(this IYield @yield)
        {
            // A null yield counts as finished, so WhenFinished calls the callback at once with
            // null.
            return @yield == null || @yield.State == YieldState.Done || @yield.State == YieldState.Error;
        }
    }
}
