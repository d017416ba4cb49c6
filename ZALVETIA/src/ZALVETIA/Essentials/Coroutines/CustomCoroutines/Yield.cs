/*
 * A yield instruction completed by hand: SetDone marks it Done and notifies listeners.
 */
namespace ZALVETIA.Essentials.Coroutines.CustomCoroutines
{
    using System;

    public class Yield : IYield
    {
        /// <summary>
        /// A shared instance that is already Done, built once by the static constructor.
        /// </summary>
        public static readonly IYield Done;

        static Yield()
        {
            var instruction = new Yield();
            instruction.SetDone();
            Done = instruction;
        }

        #region Implementation of IYield

        /// <inheritdoc />
        public YieldState State { get; private set; }

        /// <inheritdoc />
        public event Action<IYield> StateChanged;

        #endregion


        public void SetDone()
        {
            if (this.IsFinished()) return;

            this.State = YieldState.Done;
            this.StateChanged?.Invoke(this);
        }
    }
}
