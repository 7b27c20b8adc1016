using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;

// Screens opened the way their buttons open them, on the served configs and a new player's state.
public class UITests : GameTest
{
	static readonly string Data = Path.Combine(ResourcesPath, "../../stubs/GameServer/Data");

	public UITests()
	{
		new GameObject("GameApplication").AddComponent<GameApplication>();
		ConfigManager.HardReset();
		StateManager.HardReset();
		foreach (ConfigData.ConfigSheet sheet in Enum.GetValues(typeof(ConfigData.ConfigSheet)))
		{
			string file = Path.Combine(Data, "config", sheet + ".json");
			if (File.Exists(file))
				ConfigData.Inst.ApplyConfig(JSONArray.Parse(File.ReadAllText(file)), sheet, ConfigData.Mode.Write, false);
		}
		StateManager.Instance.ApplyJsonDelta(JSONObject.Parse(File.ReadAllText(Path.Combine(Data, "newplayer.json"))));
	}

	// The map's UI with one screen of `T` for `layout`, hidden as the map shows.
	static T Screen<T>(string layout) where T : Component
	{
		GameObject screen = null;
		RegisterScene("UI", new SceneObject("Camera", typeof(Camera), typeof(CameraManager)) { Tag = "MainCamera" },
			new SceneObject("UIMap", typeof(UIMap)), new SceneObject("UICamp", typeof(UICamp)), new SceneObject("MapMain", typeof(MapMain)), new SceneObject("MapConvoy", typeof(MapConvoy)), new SceneObject("AudioController", typeof(AudioController)),
			new SceneObject(layout, typeof(UIShowHide), typeof(T)) {
				Setup = g => Set((screen = g).GetComponent<UIShowHide>(), "m_layouts", new[] { layout }) });
		LoadScene("UI");
		Frame();
		UIShowHide.AuxChangeLayout(UIShowHide.BottomLayout);
		Assert.False(screen.activeSelf);
		return screen.GetComponent<T>();
	}

	// until GameTest.BootToMap lands: the stand-in server (or one already listening) and the example's boot
	static FieldInfo F(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance); }
	static void Set(object o, string name, object v) { F(o, name).SetValue(o, v); }
	static object Field(object o, string name) { return F(o, name).GetValue(o); }

	[Fact]
	public void PlayerNameRefusesAnEmptyNameAndSendsAGivenOne()
	{
		ConfigData.Inst.Language["tr.ui.player_name_enter_name"] = "Enter your name:";
		UIPlayerNameLayout screen = Screen<UIPlayerNameLayout>("playerName");
		UIShowHide.AuxChangeLayout("playerName");
		Assert.True(screen.gameObject.activeInHierarchy);
		InputField name = (InputField)Field(screen, "m_playerName");
		name.text = "   ";
		GameCommandQueue.Instance.Reset();
		screen.ContinueClicked();
		Assert.False(((GameObject)Field(screen, "m_confirmationContainer")).activeSelf);
		name.text = " Rusty ";
		screen.ContinueClicked();
		Assert.Equal("Rusty", ((Text)Field(screen, "m_confirmationName")).text);
		screen.ConfirmClicked();
		Assert.True(((GameObject)Field(screen, "m_waitContainer")).activeSelf);
		Assert.True(GameCommandQueue.Instance.HasCommands());
	}

	[Fact]
	public void OutOfFuelSpendsPremiumForAFullTankOrSendsToTheShopWhenShort()
	{
		UIOutOfFuelPopup screen = Screen<UIOutOfFuelPopup>("outOfFuel");
		UIShowHide.AuxChangeLayout("outOfFuel");
		StateData.Inst.Convoy.Fuel = 20;
		StateData.Inst.Wallet.Premium = 30;
		screen.BuyClicked();
		Assert.Equal("outOfPremium", UIShowHide.CurrentLayout);
		Assert.Equal(20, StateData.Inst.Convoy.Fuel);
		StateData.Inst.Wallet.Premium = 50;
		screen.BuyClicked();
		Assert.Equal(100, StateData.Inst.Convoy.Fuel);
		Assert.Equal(10, StateData.Inst.Wallet.Premium);
	}

	[Fact]
	public void WorkshopOpenedOnTheMapTheStartReachesListsTheVehicles()
	{
		Assert.True(BootToMap());
		UIShowHide.AuxChangeLayout("workshop");
		UIWorkshopPanel[] panels = SingletonMonoUI<UIWorkshopLayout>.Instance.GetComponentsInChildren<UIWorkshopPanel>();
		Assert.True(panels.Length > 1);
		Assert.Equal(panels.Length, panels.Select(p => ((Text)Field(p, "m_nameText")).text).Distinct().Count());
	}
}
