// Stand-in for UnityEngine.Profiler (Unity engine): the figures of the running process
using System;

namespace UnityEngine
{
	public sealed class Profiler
	{
		public static uint GetMonoUsedSize() { return (uint)GC.GetTotalMemory(false); }
		public static uint GetMonoHeapSize() { return (uint)Math.Max(GC.GetTotalMemory(false), Environment.WorkingSet); }
		public static uint GetTotalAllocatedMemory() { return (uint)GC.GetTotalMemory(false); }
		public static uint GetTotalReservedMemory() { return (uint)Environment.WorkingSet; }
		public static uint GetTotalUnusedReservedMemory() { return (uint)Math.Max(0L, Environment.WorkingSet - GC.GetTotalMemory(false)); }
		/// <summary>
		/// Always 0 here, whereas Unity reports the object's memory size.
		/// </summary>
		public static int GetRuntimeMemorySize(Object o) { return 0; }
	}
}
