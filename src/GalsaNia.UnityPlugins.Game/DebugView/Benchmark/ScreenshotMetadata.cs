/*
 * Property bag for one benchmark screenshot: quality level, file path and name, pixel height and
 * width, an FPS value and a shot name.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
	/// <summary>
	/// Holds additional information about the screenshot
	/// </summary>
	public class ScreenshotMetadata
	{
		public GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel QualityLevel { get; set; }
		public string FilePath { get; set; }
		public string FileName { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
		public int FPS { get; set; }
		public string ShotName { get; set; }
	}
}
