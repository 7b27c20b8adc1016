// Stand-in for UnityEngine.Screen, SystemInfo and QualitySettings: a desktop machine with fixed settings.
using System;
using System.IO;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

	public partial class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi => 96f;
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; }
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public partial class SystemInfo
	{
		public static string deviceName => Environment.MachineName;
		public static string deviceModel => "PC";
		// Stable per data folder: kept in a file there.
		public static string deviceUniqueIdentifier
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static int systemMemorySize => 8192;
		public static int graphicsMemorySize => 1024;
		public static int processorCount => Environment.ProcessorCount;
		public static string graphicsDeviceName => "Headless";
		public static bool supportsImageEffects => false;
	}

	public partial class QualitySettings
	{
		static int s_level = 2;
		public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int GetQualityLevel() => s_level;
		public static void SetQualityLevel(int index) => s_level = Mathf.Clamp(index, 0, names.Length - 1);
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
		public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_level + 1);
		public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_level - 1);
		public static float shadowDistance { get; set; } = 40f;
		public static int shadowCascades { get; set; } = 1;
		public static ShadowProjection shadowProjection { get; set; }
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}
}
