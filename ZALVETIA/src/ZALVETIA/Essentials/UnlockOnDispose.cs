using System;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Returned by Initializer.Lock(); disposing it releases that lock once.
    /// </summary>
    public struct UnlockOnDispose : IDisposable
    {
        private bool _locked;

        internal UnlockOnDispose(bool locked)
        {
            _locked = locked;
        }

        public void Dispose()
        {
            if (!_locked)
            {
                return;
            }
            _locked = false;
            Initializer.Unlock();
        }
    }
}
