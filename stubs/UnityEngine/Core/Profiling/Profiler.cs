// Stand-in for the engine's UnityEngine.Profiling.Profiler: the managed heap stands for the engine's memory.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong()
        {
            return GC.GetTotalMemory(false);
        }
    }
}
