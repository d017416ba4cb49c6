// Stand-in for UnityEngine.Profiling.Profiler: no profiler; memory figures come from the .NET runtime.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }

        /// <summary>No graphics driver in the stand-in.</summary>
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
    }
}
