// Not a Unity API: the host's side of the engine stand-in (runs frames, registers scenes and prefabs, delivers input, reads the log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public sealed partial class SceneObject
		{
			public string Name;
			public Type[] Components;
			public string Tag;
			public bool Active = true;
			public SceneObject[] Children;
			// Called once the scene's objects all exist, before placeholders and Awake (e.g. to wire references).
			public Action<GameObject> Setup;
			public SceneObject(string name, params Type[] components) { Name = name; Components = components; }
		}

		public static void Frame(float deltaTime = 1f / 60f) => Engine.Frame(deltaTime);
		public static void RunFrames(int count, float deltaTime = 1f / 60f) { for (int i = 0; i < count; i++) Engine.Frame(deltaTime); }
		// Runs frames until the condition holds or timeoutSeconds of wall-clock time pass; realTime paces frames to the clock.
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f, float deltaTime = 1f / 60f, bool realTime = true)
		{
			var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (!condition())
			{
				if (DateTime.UtcNow > end) return false;
				Engine.Frame(deltaTime);
				if (realTime) Thread.Sleep((int)(deltaTime * 1000f));
			}
			return true;
		}

		public static void RegisterScene(string name, params SceneObject[] objects) => Engine.s_scenes.Add((name, objects));
		// Builds the scene now (as a single load at the end of a frame would).
		public static void LoadScene(string name) => Engine.LoadScene(name, false);
		public static void RegisterPrefab(string path, params Type[] components) => Resources.Register(path, () => new GameObject(Path.GetFileName(path), components));
		public static void RegisterAssetFolder(string folder, Type type) => Resources.s_folders[folder.Trim('/') + "/"] = type;
		public static void RegisterPrefab(string path, Func<GameObject> build) => Resources.Register(path, build);

		public static void PressKey(KeyCode key) => Input.Press(key);
		public static void ReleaseKey(KeyCode key) => Input.Release(key);
		public static void PressMouseButton(int button) => Input.Press(KeyCode.Mouse0 + button);
		public static void ReleaseMouseButton(int button) => Input.Release(KeyCode.Mouse0 + button);
		public static void SetMousePosition(Vector3 position) => Input.s_mouse = position;
		// Touches for the next frame only.
		public static void SetTouches(params Touch[] touches) => Input.s_touches = touches ?? new Touch[0];

		public static void SetApplicationPause(bool paused) => Engine.BroadcastAll("OnApplicationPause", paused);
		public static bool QuitRequested => Application.s_quit;

		public static bool LogToConsole { get; set; } = true;
		static readonly List<string> s_log = new List<string>();
		static bool s_inLog;
		public static IReadOnlyList<string> LogLines { get { lock (s_log) return s_log.ToArray(); } }
		public static void ClearLog() { lock (s_log) s_log.Clear(); }
		internal static void Log(string message, string stackTrace, LogType type)
		{
			var line = "[" + type + "] " + message;
			lock (s_log)
			{
				if (s_log.Count >= 100000) s_log.RemoveRange(0, 50000);
				s_log.Add(line);
			}
			if (LogToConsole) Console.WriteLine(type == LogType.Exception && stackTrace.Length > 0 ? line + "\n" + stackTrace : line);
			if (s_inLog) return;
			s_inLog = true;
			try { Application.RaiseLog(message, stackTrace, type); }
			catch (Exception e) { Console.WriteLine("[Exception] in a log handler: " + e.Message); }
			finally { s_inLog = false; }
		}

		static string s_resourcesPath;
		// Where Resources.Load finds text assets: set here, else env UNITY_RESOURCES_PATH, else the first src/Resources above the program or the current directory.
		public static string ResourcesPath
		{
			get
			{
				if (s_resourcesPath != null) return s_resourcesPath;
				var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
				if (!string.IsNullOrEmpty(env)) return env;
				foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
					for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return Path.Combine(d.FullName, "src", "Resources");
				return null;
			}
			set => s_resourcesPath = value;
		}

		// A fresh engine: every object destroyed (with OnDisable/OnDestroy), registries, time, input, log and PlayerPrefs cache cleared.
		public static void Reset()
		{
			// the scene first, as a scene unload does, then what DontDestroyOnLoad kept
			foreach (var root in Engine.s_gameObjects.Where(g => g.transform.m_parent == null).OrderBy(g => g.m_dontDestroy).ToArray()) Engine.DestroyNow(root);
			Engine.Clear();
			Engine.s_scenes.Clear();
			Engine.s_loadedLevelName = "";
			Engine.s_loadedLevel = -1;
			Resources.Clear();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.ClearCache();
			Application.ClearLogHandlers();
			Application.s_quit = false;
			Screen.SetResolution(1280, 720, false);
			ClearLog();
		}
	}
}
