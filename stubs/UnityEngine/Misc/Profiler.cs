// Stand-in for UnityEngine.Profiling.Profiler: no profiler; memory figures come from the .NET runtime.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }

        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }

        /// <summary>No graphics driver in the stand-in.</summary>
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;

        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);

        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
    }
}
