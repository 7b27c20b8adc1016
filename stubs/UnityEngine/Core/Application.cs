// Stand-in for UnityEngine.Application: a desktop player; scene loads go to the host's registered scenes.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
		internal static void ClearLogHandlers() => logMessageReceived = null;

		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isMobilePlatform => false;
		public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data").Replace('\\', '/');
		// Read each time so tests can point it at a fresh folder.
		public static string persistentDataPath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "convoy-game");
				Directory.CreateDirectory(p);
				return p.Replace('\\', '/');
			}
		}
		public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "convoy-game-cache").Replace('\\', '/');
		public static SystemLanguage systemLanguage
			=> Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE"), true, out SystemLanguage l) ? l : SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static string version => "1.0";
		public static string bundleIdentifier => "com.example.convoy";
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		internal static bool s_quit;
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			if (!s_quit) { s_quit = true; Engine.BroadcastAll("OnApplicationQuit"); }
		}

		public static void LoadLevel(string name) => Engine.QueueLoad(name, false);
		public static void LoadLevel(int index) => Engine.QueueLoad(index, false);
		public static void LoadLevelAdditive(string name) => Engine.QueueLoad(name, true);
		public static AsyncOperation LoadLevelAsync(string name) => Engine.QueueLoad(name, false);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => Engine.QueueLoad(name, true);
		public static string loadedLevelName => Engine.s_loadedLevelName;
		public static int loadedLevel => Engine.s_loadedLevel;
	}
}
