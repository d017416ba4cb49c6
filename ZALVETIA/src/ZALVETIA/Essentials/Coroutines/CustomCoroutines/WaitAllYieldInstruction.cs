/*
 * Combines several yield instructions into one that finishes only after every added one is Done,
 * or fails as soon as any one reports Error. It starts Done, switches to Yielding when a pending
 * yield is added, and subscribes to that yield's StateChanged. Check then drops finished yields
 * and raises its own StateChanged when the overall state changes.
 */
using System;
using System.Collections.Generic;

namespace ZALVETIA.Essentials.Coroutines.CustomCoroutines
{
    using System.Runtime.ExceptionServices;

    public class WaitAllYieldInstruction : IYield
    {
        private readonly List<IYield> _yields;


        public WaitAllYieldInstruction() : this(2) { }

        public WaitAllYieldInstruction(int capacity)
        {
            this.State = YieldState.Done;
            this._yields = new List<IYield>(capacity);
        }

        public WaitAllYieldInstruction(params IYield[] yields)
        {
            this.State = YieldState.Done;
            this._yields = new List<IYield>(yields.Length);
            foreach (var @yield in yields)
            {
                this.Add(@yield);
            }
        }

        public YieldState State { get; private set; }
        public event Action<IYield> StateChanged;

        public void Add(IYield @yield)
        {
            if (@yield == null) return;
            // An errored wait stays errored: new yields are neither tracked nor subscribed.
            if (this.State == YieldState.Error) return;

            // Yields that are already Done are skipped, so adding only finished yields leaves the
            // state Done.
            if (@yield.State != YieldState.Done)
            {
                if (@yield.State == YieldState.Error)
                {
                    // An already-failed yield goes straight to Check, which clears the tracked
                    // yields, sets Error and notifies listeners.
                    this.Check(@yield);
                }
                else
                {
                    this.State = YieldState.Yielding;
                    this._yields.Add(@yield);
                    @yield.StateChanged += this.Check;
                }
            }
        }

        private void Check(IYield @yield)
        {
            var prevState = this.State;

            switch (@yield.State)
            {
                case YieldState.Done:
                    
                    // Unsubscribing before removal stops a finished yield from calling Check
                    // again.
                    @yield.StateChanged -= this.Check;
                    this._yields.Remove(@yield);

                    if (this._yields.Count == 0)
                    {
                        this.State = YieldState.Done;
                    }
                    break;

                case YieldState.Error:
                    for (int i = 0; i < this._yields.Count; i++)
                    {
                        this._yields[i].StateChanged -= this.Check;
                    }
                    this._yields.Clear();
                    this.State = YieldState.Error;
                    break;
            }

            // Listeners hear only real transitions, such as Yielding to Done when the last of
            // three yields finishes, not the two earlier completions.
            if (prevState != this.State)
            {
                this.StateChanged?.Invoke(this);
            }
        }


        public static WaitAllYieldInstruction operator +(WaitAllYieldInstruction wait, IYield add)
        {
            wait.Add(add);
            return wait;
        }
    }
}
