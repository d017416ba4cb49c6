/*
 * Reusable signal whose state is Done only while Fire notifies subscribers, then returns to
 * Yielding, so it can be awaited again and again.
 */
using System;

namespace ZALVETIA.Essentials.Coroutines.CustomCoroutines
{
    public class YieldAutoReset : IYield
    {
        public YieldAutoReset()
        {
            State = YieldState.Yielding;
        }

        public event Action<IYield> StateChanged;

        public YieldState State { get; private set; }

        public virtual void Fire()
        {
            var temp = StateChanged;
            // With no subscriber the state never changes.
            if (temp != null)
            {
                State = YieldState.Done;
                try
                {
                    temp(this);
                }
                finally
                {
                    // The finally block restores Yielding even when a subscriber throws.
                    State = YieldState.Yielding;
                }
            }
        }
    }
}
