/*
 * Waits until the first of several IYield values finishes, then takes that yield's state, stores
 * it in First and drops its subscriptions to the others. Yields added after completion are
 * ignored, and one that is already finished completes the wait right away.
 */
using System;
using System.Collections.Generic;

namespace ZALVETIA.Essentials.Coroutines.CustomCoroutines
{
    public class WaitAnyYieldInstruction : IYield
    {
        public IYield First { get; private set; }
        private readonly List<IYield> _yields = new List<IYield>();
        /// <summary>
        /// Starting with an empty handler lets Complete raise the event without a null check.
        /// </summary>
        public event Action<IYield> StateChanged = x => { };

        public WaitAnyYieldInstruction()
        {

        }

        public WaitAnyYieldInstruction(params IYield[] yields)
        {
            foreach (var item in yields)
            {
                Add(item);
            }
        }

        public bool HasCompleted { get; private set; }

        public YieldState State { get; private set; }

        public void Add(IYield @yield)
        {
            if (this.IsFinished())
            {
                return;
            }
            if (@yield.IsFinished())
            {
                Complete(@yield);
                return;
            }
            @yield.StateChanged += Check;
            _yields.Add(@yield);
        }

        private void Complete(IYield @yield)
        {
            First = @yield;
            for (int i = 0; i < _yields.Count; i++)
            {
                _yields[i].StateChanged -= Check;
            }
            _yields.Clear();
            State = @yield.State;
            StateChanged(this);
        }

        private void Check(IYield @yield)
        {
            if (!@yield.IsFinished())
            {
                return;
            }

            @yield.StateChanged -= Check;
            // Remove succeeds only while the yield is still tracked, so a yield finishing after
            // Complete cleared the list cannot complete the wait twice.
            if (_yields.Remove(@yield))
            {
                Complete(@yield);
            }
        }
    }
}
