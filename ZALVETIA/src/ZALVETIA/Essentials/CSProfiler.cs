using System;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Profiler scopes; without the engine's profiler a scope only marks its extent.
    /// </summary>
    public static class CSProfiler
    {
        public struct Scope : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public static Scope Auto(bool enabled)
        {
            return new Scope();
        }
    }
}
