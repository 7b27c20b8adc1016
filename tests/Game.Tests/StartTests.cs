using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void BootsFromAppStartToTheMap()
	{
		Assert.True(BootToMap());
		Assert.Equal(Scenes.Map, GameApplication.Instance.ActiveLevel);
		Assert.True(ConfigManager.Instance.IsLoaded);
		Assert.Equal(ClientState.Idle, GameHTTPClient.Instance.ClientState);
		Assert.False(string.IsNullOrEmpty(StateData.Inst.Convoy.CurrentNode));
	}

	[Fact]
	public void ServerDownGoesToNoNetwork()
	{
		GameServer.Stop();
		GameScenes.Register();
		EngineHost.LoadScene("AppStart");
		EngineHost.Frame();
		GameScenes.Press("Local");
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "NoNetwork", 30));
		Assert.False(GameScenes.MapUp);
	}

	[Fact]
	public void LongPauseResetsTheConnectionAndBootsAgain()
	{
		Assert.True(BootToMap());
		EngineHost.SetApplicationPause(true);
		// the pause began longer ago than GameApplication's timeout
		typeof(GameApplication).GetField("m_dtPauseTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameApplication.Instance, DateTime.Now.AddMinutes(-6));
		EngineHost.SetApplicationPause(false);
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "ResetConnection", 5));
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "AppStart", 5));
		EngineHost.Frame();
		GameScenes.Press("Local");
		Assert.True(EngineHost.RunUntil(() => GameScenes.MapUp, 30));
	}

	[Fact]
	public void ABuildTheServerNoLongerTakesShowsTheNewBuildPopupWithTheStoresAddress()
	{
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_MIN_BUILD", int.MaxValue.ToString());
		try
		{
			GameServer.Start();
			GameScenes.Register();
			EngineHost.LoadScene("AppStart");
			EngineHost.Frame();
			GameScenes.Press("Local");
			Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<UINewBuildPopup>() != null, 30));
			UnityEngine.Object.FindObjectOfType<UINewBuildPopup>().GotoAppStoreClicked();
			Assert.Contains(EngineHost.LogLines, l => l.Contains("Application.OpenURL: https://play.google.com/store"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_MIN_BUILD", null);
			GameServer.Stop();
		}
	}
}
