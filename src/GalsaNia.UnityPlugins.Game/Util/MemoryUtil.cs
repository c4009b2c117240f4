/*
 * Memory helpers that log Mono heap figures in megabytes. One forces full garbage collection and,
 * in debug builds with a reason given, reports used and heap size before and after. The other logs
 * the current figures every time it is called.
 */
using GalsaNia.UnityPlugins.Game;
using System;
using System.Text;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class MemoryUtil
    {
        public static void ForceGarbageCollection(string reason = null)
        {
            uint monoOldHeapSize = Profiler.GetMonoHeapSize();
            uint monoOldUsedSize = Profiler.GetMonoUsedSize();

            long maxMemory = long.MaxValue;
            long newMaxMemory = 0L;

            // Repeats full collections until the total memory measured before a pass equals the
            // total after it, so objects released by finalizers are collected too. The differing
            // start values force at least one pass.
            while (maxMemory != newMaxMemory)
            {
                maxMemory = GC.GetTotalMemory(false);
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
                newMaxMemory = GC.GetTotalMemory(true);
            }

            // Positive when the heap grew, negative when it shrank.
            long cleaned = (long)Profiler.GetMonoHeapSize() - (long)monoOldHeapSize;

            if (!String.IsNullOrEmpty(reason) && Debug.isDebugBuild)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Forced GC!");
                sb.AppendLine(reason);
                sb.AppendLine(String.Format("old: {0:0.00} / {1:0.00} MB", monoOldUsedSize / 1048576.0, monoOldHeapSize / 1048576.0));
                sb.AppendLine(String.Format("new: {0:0.00} / {1:0.00} MB (diff: {2:0.00} MB)", Profiler.GetMonoUsedSize() / 1048576.0, Profiler.GetMonoHeapSize() / 1048576.0, cleaned / 1048576.0));
                Debug.Log(sb.ToString());
            }
        }

        public static void PrintUsedMonoMem(string reason)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(reason);
            sb.AppendLine(String.Format("MONO: {0:0.00} / {1:0.00} MB", Profiler.GetMonoUsedSize() / 1048576.0, Profiler.GetMonoHeapSize() / 1048576.0));
            Debug.Log(sb.ToString());
        }
    }
}
