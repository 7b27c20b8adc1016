using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// Store, video ads, asset bundles: the game's hubs on the plug-in stand-ins.
public class ServicesTests : GameTest
{
	public ServicesTests()
	{
		EngineHost.RegisterPrefab(UIPaths.PrefabAssetBundleManager, typeof(AssetBundleManager));
		new GameObject("GameApplication").AddComponent<GameApplication>();
		new GameObject("Services").AddComponent<StoreHub>().gameObject.AddComponent<VideoAdHub>().gameObject.AddComponent<AudioController>();
		ConfigManager.HardReset();
		StateManager.HardReset();
		GameCommandQueue.Instance.Reset();
		string sheet = File.ReadAllText(Path.Combine(EngineHost.ResourcesPath, "../../stubs/GameServer/Data/config/StoreProducts.json"));
		ConfigData.Inst.ApplyConfig(JSONArray.Parse(sheet), ConfigData.ConfigSheet.StoreProducts, ConfigData.Mode.Write, false);
		EngineHost.Frame();
	}

	[Fact]
	public void TheShopListsTheProductsAndAPurchaseEndsUnpaid()
	{
		ConfigManager.Instance.LoadingDone();
		StoreHub store = SingletonMonoPersistent<StoreHub>.Instance;
		Assert.True(store.CanMakePayments);
		Assert.Equal(new[] { "premium_small", "premium_large" }, store.ListSkus.ConvertAll(s => s.productId));
		store.PurchaseProduct("premium_small");
		Assert.False(StateManager.Instance.Settings.StoreBusy);
		Assert.False(GameCommandQueue.Instance.HasCommands());
	}

	[Fact]
	public void OnlyAPaidPurchaseGoesToTheServerForVerification()
	{
		ConfigManager.Instance.LoadingDone();
		Prime31.GoogleIAB.CompletePurchase("premium_large", "order-1", "signature");
		Assert.True(GameCommandQueue.Instance.HasCommands());
	}

	[Fact]
	public void TheBundleListIsReadAndLoadingReachesDone()
	{
		AssetBundleManager bundles = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager;
		bundles.SetAssetBundles(JSONArray.Parse("[{\"name\": \"map.android\", \"url\": \"http://localhost:9000/map\", \"assetVersion\": 3}]"));
		Assert.True(bundles.IsValidBundle("map", "android"));
		int calls = 1;
		while (!AssetLoader.InitAssetBundles(Scenes.Map) && calls++ < 10) { }
		Assert.True(calls < 10);
	}
}

// The services as the start joins them: booted from AppStart to the map.
public class ServicesBootTests : GameTest
{
	[Fact]
	public void AtStartHelpAndAttributionAreSetUpASoundPlaysAndStopsAndCheatKeysWork()
	{
		Assert.True(BootToMap());
		Assert.NotNull(GameApplication.Instance.Help);
		Assert.DoesNotContain(EngineHost.LogLines, l => l.Contains("m_adjust"));

		AudioController audio = SingletonMonoPersistent<AudioController>.Instance;
		AudioChannel wind = audio.PlayClipLoop(AudioGroupID.Background, AudioID.MapWind, 1f);
		EngineHost.RunFrames(10);
		Assert.True(audio.IsChannelPlaying(wind));
		audio.FadeClip(wind, 0.5f);
		Assert.True(EngineHost.RunUntil(() => !audio.IsChannelPlaying(wind), 2f, 1f / 60f, false));
		Assert.False(wind.valid);

		int coins = StateWallet.Inst.Coins;
		EngineHost.PressKey(KeyCode.Alpha9);
		EngineHost.Frame();
		EngineHost.ReleaseKey(KeyCode.Alpha9);
		Assert.True(EngineHost.RunUntil(() => GameCommandQueue.Instance.Empty, 10));
		Assert.Equal(coins + 1000, StateWallet.Inst.Coins);

		string fuel = LS.Get("name_fuel");
		EngineHost.PressKey(KeyCode.Z);
		EngineHost.Frame();
		EngineHost.ReleaseKey(KeyCode.Z);
		Assert.Equal("leuF#0#", LS.Get("name_fuel"));
		LS.ToggleLocalizationDebug();
		Assert.Equal("Fuel", fuel);
	}

	[Fact]
	public void StringsAreInTheDevicesLanguageAndAMissingKeyFallsBack()
	{
		System.Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "German");
		try
		{
			Assert.True(BootToMap());
			Assert.Equal("Treibstoff", LS.Get("name_fuel"));
			Assert.Equal("no.such.key", LS.TryGet("no.such.key"));
			Assert.Equal("", LS.Get("no.such.key"));
		}
		finally { System.Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null); }
	}

	static int IntroItemsActive() { return SingletonMono<TutorialManager>.Instance.Tutorials.Find(t => t.ID == "tc.intro").ActiveItems.Count; }

	[Fact]
	public void ANewPlayersFirstTutorialStartsOnTheMapIsSavedAndNotShownAgain()
	{
		Assert.True(BootToMap());
		Assert.True(IntroItemsActive() > 0);
		Assert.True(EngineHost.RunUntil(() => SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.intro_end") && GameCommandQueue.Instance.Empty, 40f, 0.1f, false));
		EngineHost.RunFrames(30);
		GameApplication.sm_twReset.Press(); // the debug menu's reset: the client boots again, the state from the server
		foreach (string scene in new[] { "ResetConnection", "AppStart" })
			Assert.True(EngineHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene, 10));
		EngineHost.Frame();
		GameScenes.Press("Local");
		Assert.True(EngineHost.RunUntil(() => GameScenes.MapUp, 30));
		Assert.Contains("#tc.intro,mt.intro_end", StateData.Inst.CompletedTutorials);
		Assert.Equal(0, IntroItemsActive());
	}

	[Fact]
	public void AnEmptyDailysWatchAdButtonShowsTheNoAdPopupWhoseButtonGoesBackAndClaimsNothing()
	{
		Assert.True(BootToMap());
		EngineHost.RunFrames(2);
		UIShowHide.AuxChangeLayout("missions"); // as its map button does
		Assert.True(EngineHost.RunUntil(() => GameCommandQueue.Instance.Empty, 10));
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UIMissionWelcomeEmptyPanel>().AdClicked();
		Assert.Equal("videoNotAvailablePopUp", UIShowHide.CurrentLayout);
		GameObject button = SingletonMono<UIMap>.Instance.transform.Find("videoPopUp,videoNotAvailablePopUp/Button").gameObject;
		Assert.True(button.activeInHierarchy);
		button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.Equal("missions", UIShowHide.CurrentLayout);
		Assert.False(button.activeInHierarchy);
		Assert.False(GameCommandQueue.Instance.HasCommands());
	}
}
