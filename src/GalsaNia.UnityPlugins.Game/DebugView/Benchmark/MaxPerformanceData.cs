using System;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    public struct MaxPerformanceData
    {
        /// <summary>
        /// This is a struct, so changing a copy leaves the original unchanged.
        /// </summary>
        public TimeSpan LoadingTime;

        //amounts of bytes the application allocated for managed objects.
        public long TotalMemory;

        public int FPS;
    }
}
