// Stand-in for UnityEngine.Debug: messages go to Application.logMessageReceived and the host's log.

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public partial class Debug
	{
		public static bool isDebugBuild => true;
		public static void Log(object message) => Write(message, LogType.Log);
		public static void Log(object message, Object context) => Write(message, LogType.Log);
		public static void LogWarning(object message) => Write(message, LogType.Warning);
		public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
		public static void LogError(object message) => Write(message, LogType.Error);
		public static void LogError(object message, Object context) => Write(message, LogType.Error);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(System.Exception exception) => EngineHost.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		public static void LogException(System.Exception exception, Object context) => LogException(exception);
		public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }
		public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }
		public static void Break() { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
		static void Write(object message, LogType type) => EngineHost.Log(message == null ? "Null" : message.ToString(), "", type);
	}
}
