using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;

// Screens of the map that the start reaches, each opened the way its button opens it, on the served configs and a new player's state.
public class UITests : GameTest
{
	// Boots to the map and opens `layout` as its button does; the screen's `T`
	static T Screen<T>(string layout) where T : Component
	{
		Assert.True(BootToMap());
		RunFrames(2);
		T screen = SingletonMono<UIMap>.Instance.GetComponentInChildren<T>(true);
		Assert.False(screen.gameObject.activeInHierarchy);
		UIShowHide.AuxChangeLayout(layout);
		Assert.True(screen.gameObject.activeInHierarchy);
		return screen;
	}

	static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

	[Fact]
	public void PlayerNameRefusesAnEmptyNameAndSendsAGivenOne()
	{
		UIPlayerNameLayout screen = Screen<UIPlayerNameLayout>("playerName");
		InputField name = (InputField)Field(screen, "m_playerName");
		name.text = "   ";
		screen.ContinueClicked();
		Assert.False(((GameObject)Field(screen, "m_confirmationContainer")).activeSelf);
		string given = "Rusty" + DataPath.Substring(DataPath.Length - 6);
		name.text = " " + given + " ";
		screen.ContinueClicked();
		Assert.Equal(given, ((Text)Field(screen, "m_confirmationName")).text);
		screen.ConfirmClicked();
		Assert.True(((GameObject)Field(screen, "m_waitContainer")).activeSelf);
		Assert.True(RunUntil(() => StateData.Inst.Name == given, 10));
	}

	[Fact]
	public void WorkshopListsTheVehicles()
	{
		UIWorkshopLayout screen = Screen<UIWorkshopLayout>("workshop");
		UIWorkshopPanel[] panels = screen.GetComponentsInChildren<UIWorkshopPanel>();
		Assert.True(panels.Length > 1);
		Assert.Equal(panels.Length, panels.Select(p => ((Text)Field(p, "m_nameText")).text).Distinct().Count());
	}
}
