// Stand-in for UnityEngine.SystemInfo (Unity engine): a plain handheld with the host's processors
using System;

namespace UnityEngine
{
	/// <summary>
	/// Apart from deviceName, operatingSystem and processorCount, which read the host process,
	/// every value here is fixed, whereas Unity reports the actual device and graphics hardware.
	/// </summary>
	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "Generic Android device"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return "ARMv7 VFPv3 NEON"; } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Generic GPU"; } }
		public static string graphicsDeviceVendor { get { return "Generic"; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "OpenGL ES 2.0"; } }
		public static int graphicsMemorySize { get { return 256; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
		public static int supportedRenderTargetCount { get { return 1; } }
		public static bool supports3DTextures { get { return false; } }
		public static bool supportsAccelerometer { get { return true; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsGyroscope { get { return true; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsLocationService { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsRenderToCubemap { get { return true; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsVibration { get { return true; } }
	}
}
