/*
 * Holds options for a benchmark run as settable properties. The constructor starts with an empty
 * SkipList and turns on memory dumps, shot changes and polygon counts, leaving the other flags
 * false and the paths null.
 */
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark {
	public class BenchmarkSettings {
		public string TargetDirectory { get; set; }
		public bool CreateCsv { get; set; }
		public string CsvTargetFile { get; set; }
		public bool CreateNewDirectory { get; set; }
		public bool CreateScreenshots { get; set; }
		public bool SetQuality { get; set; }
		public HashSet<string> SkipList { get; set; }
		public bool DumpMemoryData { get; set; }
		public bool ChangeShots { get; set; }
		public bool CountPolys { get; set; }

		public BenchmarkSettings() {
			SkipList = new HashSet<string>();
			DumpMemoryData = true;
			ChangeShots = true;
			CountPolys = true;
		}
	}
}
