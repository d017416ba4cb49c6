/*
 * Builds a multi-line memory usage summary, marked with CheatGuiDisplayable, and queries the
 * system and profiler again on every read.
 */
using ZALVETIA.Essentials.CheatGui;

using UnityEngine;
using UnityEngine.Profiling;

public class SystemInfoInCheatGUI : MonoBehaviour
{
    // -------------- MEMORY CHECKS
    [CheatGuiDisplayable(false, true, true)]
    string MemoryInfoText
    {
        get
        {
            // Byte counts are divided by 1024 for KB or 1048576 for MB, while systemMemorySize is
            // already in MB. Passing false to GetTotalMemory skips forcing a collection.
            return
                string.Format("RAM: {0} MB\n", SystemInfo.systemMemorySize) +
                string.Format("Mono: {0} KB\n", (System.GC.GetTotalMemory(false)) / 1024) +
                string.Format("VideoMem: {0} MB\n", (Profiler.GetAllocatedMemoryForGraphicsDriver()) / 1048576) +
                string.Format("UnityTotal: {0} KB\n", (Profiler.GetTotalReservedMemoryLong()) / 1024) +
                string.Format("UnityAlloc: {0} KB", (Profiler.GetTotalAllocatedMemoryLong()) / 1024);
        }
    }
}
