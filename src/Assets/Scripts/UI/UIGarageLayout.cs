/*
 * Runs the garage screen as a single shared UI object that holds the current garage mode and the
 * index of the driver being equipped, which vehicle panels read when they refresh. Each time it is
 * enabled on the "garage" layout, it shows the choose backdrop, and in vehicle selection for a set
 * driver it also shows that driver's portrait in a corner. On the same enable it pushes the garage
 * tutorial context once and fires tutorial start triggers. OnDisable pops that context again.
 * Every frame Update retitles the screen from the active garage filter and maps Escape to going
 * back.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGarageLayout : SingletonMonoUI<UIGarageLayout>
{
	public enum GarageMode { SelectVehicle, SelectTurret, Garage, Buy };

	[SerializeField]
	UnityEngine.UI.ScrollRect m_scrollRect;
	[SerializeField]
	Text m_titleText;
	[SerializeField]
	Image m_cornerChooseImage;
	[SerializeField]
	Image m_chooseBackgroundImage;

	/// <summary>
	/// Set from outside before the screen is enabled; OnEnable and the vehicle panels branch on it.
	/// </summary>
	GarageMode m_mode;
	/// <summary>
	/// -1 means no driver is chosen; any other value indexes StateConvoy.Inst.Drivers.
	/// </summary>
	int m_selectedDriver = -1;

	/// <summary>
	/// Holds the result of the tutorial push, so OnEnable pushes at most once and OnDisable pops
	/// only a context that was actually pushed.
	/// </summary>
	bool m_tutorialPushed;

	public ScrollRect ScrollRect
	{
		get
		{
			return m_scrollRect;
		}
	}

	public GarageMode Mode
	{
		get { return m_mode; }
		set { m_mode = value; }
	}

	public int SelectedDriver
	{
		get { return m_selectedDriver; }
		set { m_selectedDriver = value; }
	}

	void Awake()
	{
		base.Awake();

		DebugUtils.Assert(m_scrollRect != null, "m_scrollRect");
		DebugUtils.Assert(m_titleText != null, "m_titleText");
		DebugUtils.Assert(m_cornerChooseImage != null, "m_cornerChooseImage");
		DebugUtils.Assert(m_chooseBackgroundImage != null, "m_chooseBackgroundImage");
	}

	void OnEnable()
	{
		// During startup or teardown the application or tutorial manager may not exist yet, so
		// nothing is set up.
		if (!SingletonMonoPersistent<GameApplication>.Created || !SingletonMono<TutorialManager>.Created)
		{
			return;
		}

		// Enabling under any other layout name leaves the images and tutorial untouched.
		if (!UIShowHide.CurrentLayout.Equals("garage"))
		{
			return;
		}

		m_chooseBackgroundImage.enabled = (m_mode == GarageMode.SelectVehicle);
		m_cornerChooseImage.enabled = false;

		// The corner portrait appears only when a vehicle is being picked for a specific driver.
		if(m_mode == GarageMode.SelectVehicle && m_selectedDriver != -1)
		{
			m_cornerChooseImage.enabled = true;

			ConfigItem driverItem = ConfigData.Inst.GetItem(StateConvoy.Inst.Drivers[m_selectedDriver].DriverID);
			m_cornerChooseImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + driverItem.InventoryIcon);
		}

		if (SingletonMono<MapMain>.Created && !m_tutorialPushed && (UIShowHide.CurrentLayout == "garage"))
		{
			m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.garage_tutorial"); // GARAGE

			// The garage start trigger fires only after the second-vehicle tracker is done and the
			// push succeeded; the third-vehicle trigger also needs its own tracker done.
			if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.second_vehicle_built") && m_tutorialPushed)
			{
				TutorialEvents.NotifyTutorialTrigger("mt.garage.start");
				if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_third_vehicle"))
				{
					TutorialEvents.NotifyTutorialTrigger("mt.garage.third_vehicle");
				}
			}
		}
	}

	void OnDisable()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created || !SingletonMono<TutorialManager>.Created)
		{
			return;
		}

		if (SingletonMono<MapMain>.Created && m_tutorialPushed)
		{
			TutorialEvents.NotifyTutorialPop("tc.garage_tutorial"); // GARAGE
			m_tutorialPushed = false;
		}
	}

	void Update()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}

		// The filter enum is cast to an index, so GarageFilterIDs must list its IDs in the enum's
		// order.
		m_titleText.text = LS.Get(UIGarageFilter.GarageFilterIDs[(int)UIGarageFilter.CurrentFilter]);

		// escape  out key
		if (UIShowHide.CurrentLayout != "map")
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				SingletonMono<UIMap>.Instance.ClickSound();
				UIShowHide.AuxChangeLayout("back", true);
			}
		}
	}
}
