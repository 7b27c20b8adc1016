using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a fresh engine stand-in with its own data folder.
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
		EngineHost.LogToConsole = false;
		EngineHost.Reset();
		UnityEngine.Random.InitState(1); // the same battle each run
		// what the game's own ResetConnection scene resets, so no test sees another's state
		GameCommandQueue.Instance.Reset();
		ConfigManager.HardReset();
		StateManager.HardReset();
	}

	// Boots the game as the example does: the AppStart scene, the button a user presses, frames until the map is up.
	protected static bool BootToMap(string server = "Local")
	{
		GameServer.Start();
		GameScenes.Register();
		EngineHost.LoadScene("AppStart");
		EngineHost.Frame();
		GameScenes.Press(server);
		return EngineHost.RunUntil(() => GameScenes.MapUp, 30);
	}

	// the authenticate answer: the new player's state as a delta from {}
	protected static void Authenticate()
	{
		JSONObject player = JSONObject.Parse(File.ReadAllText(Path.Combine(EngineHost.ResourcesPath, "../../stubs/GameServer/Data/newplayer.json")));
		JSONArray ops = new JSONArray();
		foreach (var kv in player)
		{
			ops.Add(JSONArray.Parse("[\"+\", [\"" + kv.Key + "\"]]"));
			ops[ops.Length - 1].Array.Add(kv.Value);
		}
		JSONObject delta = new JSONObject();
		delta.Add("operations", ops);
		StateManager.Instance.ApplyJsonDelta(delta);
	}

	// Boots to the map and opens `layout` as its button does; the screen's `T`
	protected static T Screen<T>(string layout) where T : Component
	{
		Assert.True(BootToMap());
		EngineHost.RunFrames(2);
		T screen = SingletonMono<UIMap>.Instance.GetComponentInChildren<T>(true);
		Assert.False(screen.gameObject.activeInHierarchy);
		UIShowHide.AuxChangeLayout(layout);
		Assert.True(screen.gameObject.activeInHierarchy);
		return screen;
	}

	// the engine's log holds no exception and no DEV ASSERT
	protected static void AssertLogClean() { Assert.DoesNotContain(EngineHost.LogLines, l => l.StartsWith("[Exception]") || l.Contains("DEV ASSERT")); }

	// a part's private field, as the scene file sets it
	protected static object Field(object o, string name) { return o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o); }

	public virtual void Dispose()
	{
		EngineHost.Reset();
		try { Directory.Delete(DataPath, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
	}
}

// The game server stand-in on the port GameHTTPClient.UrlLocalServer names, started once for the tests that need it.
public static class GameServer
{
	static Process s_server;

	public static void Start()
	{
		if (s_server != null && !s_server.HasExited) return;
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + "\" 9000") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		// another test run on this machine may hold the port for a while: wait for it
		for (DateTime until = DateTime.Now.AddMinutes(2); ; Thread.Sleep(1000))
		{
			s_server = Process.Start(info);
			string line = s_server.StandardOutput.ReadLine();
			if (line != null && line.StartsWith("GameServer listening")) break;
			s_server.WaitForExit();
			if (DateTime.Now > until) throw new InvalidOperationException("the game server stand-in did not start: " + s_server.StandardError.ReadToEnd());
		}
		AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
	}

	// Stops ours and waits until no other test run on this machine holds the port.
	public static void Stop()
	{
		if (s_server != null && !s_server.HasExited) { s_server.Kill(); s_server.WaitForExit(); }
		s_server = null;
		for (DateTime until = DateTime.Now.AddMinutes(2); DateTime.Now < until; Thread.Sleep(1000))
		{
			try { var probe = new TcpListener(IPAddress.Loopback, 9000); probe.Start(); probe.Stop(); return; }
			catch (SocketException) { }
		}
	}
}
