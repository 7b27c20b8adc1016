// Stand-in for the UberLogger plug-in (channelled logging and an in-game log console).
// Like the plug-in, its Debug class sits in the global namespace and so takes the place of UnityEngine.Debug
// in the game's files: it forwards the UnityEngine.Debug members the game calls and adds the channel calls.
using UnityEngine;

public static class Debug
{
	public static void Log(object message) { UnityEngine.Debug.Log(message); }
	public static void LogWarning(object message) { UnityEngine.Debug.LogWarning(message); }
	public static void LogWarning(object message, Object context) { UnityEngine.Debug.LogWarning(message, context); }
	public static void LogError(object message) { UnityEngine.Debug.LogError(message); }
	public static void LogError(object message, Object context) { UnityEngine.Debug.LogError(message, context); }
	public static void Assert(bool condition, string message) { UnityEngine.Debug.Assert(condition, message); }
	public static void Break() { UnityEngine.Debug.Break(); }
	public static void DrawLine(Vector3 start, Vector3 end) { UnityEngine.Debug.DrawLine(start, end); }
	public static void DrawLine(Vector3 start, Vector3 end, Color color) { UnityEngine.Debug.DrawLine(start, end, color); }

	public static void ULogWarningChannel(string channel, string message) { UnityEngine.Debug.LogWarning("[" + channel + "] " + message); }
}

// The in-game log console; headless, showing it only says so in the log.
public class UberLoggerAppWindow : MonoBehaviour
{
	public void ShowConsole() { UnityEngine.Debug.Log("UberLogger: log console shown"); }
}
