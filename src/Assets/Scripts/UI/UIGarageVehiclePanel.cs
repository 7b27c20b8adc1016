/*
 * Shows one garage card for one vehicle base ID and lets the player assign that vehicle to the
 * driver chosen on the garage screen. Init stores the base ID and calls Refresh, which resolves
 * the concrete vehicle ID (owned inventory copy, else the craftable one) and fills the text, class
 * icon, ability and weapon slots, driver portrait, choose button and health pips. Update
 * recomputes the stat bars every frame and redraws the main item render on a throttled schedule.
 * ChooseClicked reads UIGarageLayout's selected driver, swaps vehicles between drivers through
 * GameActivateVehicleCommand, subject to tutorial gates, and then goes back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIGarageVehiclePanel : ScrollRectPanel, UIShowHideChildrenLayerIfc
{
	[Header("Text")]
	[SerializeField]
	Text m_nameText;
	[SerializeField]
	Text m_levelText;
	[SerializeField]
	Text m_descText;
	[SerializeField]
	Image m_driverImage;
	[SerializeField]
	Text m_driverName;

	[SerializeField]
	[Header("Items")]
	UIItemRender m_itemRenderMain;

	[SerializeField]
	Image m_imageAbi;
	[SerializeField]
	Text m_itemAbiText;
	[SerializeField]
	Text m_itemAbiLevelText;

	[SerializeField]
	UIItemRender m_itemRenderWpn;
	[SerializeField]
	Text m_itemWpnText;
	[SerializeField]
	Text m_itemWpnLevelText;

	[SerializeField]
	Image m_classImage;

	[SerializeField]
	[Header("Choose button")]
	Image m_chooseButton;
	[SerializeField]
	Sprite m_chooseSprite;
	[SerializeField]
	Sprite m_selectedSprite;

	/// <summary>
	/// Armor is divided by this to fill the bar, so armor 40 gives a fill of 0.4.
	/// </summary>
	const float MaxVehicleWeaponStatValue = 100f;

	[SerializeField]
	[Header("Stats")]
	UIUnitStatBar m_armorBar;
	[SerializeField]
	UIUnitStatBar m_speedBar;
	[SerializeField]
	Text m_healthText;
	[SerializeField]
	Text m_chooseButtonText;

	private static string m_selectedVehicleID = null;
	public static string SelectedVehicleID
	{
		get { return m_selectedVehicleID; }
		set { m_selectedVehicleID = value; }
	}

	/// <summary>
	/// The base ID comes from Init; m_vehicleID is the leveled ID that Refresh resolves from it.
	/// </summary>
	string m_vehicleBaseID;
	string m_vehicleID;

	[Header("Health")]
	[SerializeField]
	Image[] m_healthImages;

	/// <summary>
	/// Cleared at the start of each Refresh before the panel is handed to UIShowHideChildren.
	/// </summary>
	HashSet<string> m_layers = new HashSet<string>();
	public HashSet<string> Layers { get { return m_layers; } }

	protected void Awake()
	{
		DebugUtils.Assert(m_nameText != null, "m_nameText");
		DebugUtils.Assert(m_levelText != null, "m_levelText");
		DebugUtils.Assert(m_descText != null, "m_descText");
		DebugUtils.Assert(m_driverImage != null, "m_driverImage");
		DebugUtils.Assert(m_driverName != null, "m_driverName");
		DebugUtils.Assert(m_itemRenderMain != null, "m_itemRenderMain");
		DebugUtils.Assert(m_imageAbi != null, "m_imageAbi");
		DebugUtils.Assert(m_itemAbiText != null, "m_itemAbiText");
		DebugUtils.Assert(m_itemAbiLevelText != null, "m_itemAbiLevelText");
		DebugUtils.Assert(m_itemRenderWpn != null, "m_itemRenderWpn");
		DebugUtils.Assert(m_itemWpnText != null, "m_itemWpnText");
		DebugUtils.Assert(m_itemWpnLevelText != null, "m_itemWpnLevelText");
		DebugUtils.Assert(m_classImage != null, "m_classImage");
		DebugUtils.Assert(m_chooseButton != null, "m_chooseButton");
		DebugUtils.Assert(m_chooseSprite != null, "m_chooseSprite");
		DebugUtils.Assert(m_selectedSprite != null, "m_selectedSprite");
		DebugUtils.Assert(m_armorBar != null, "m_armorBar");
		DebugUtils.Assert(m_speedBar != null, "m_speedBar");
		DebugUtils.Assert(m_healthText != null, "m_healthText");
		DebugUtils.Assert(m_chooseButtonText != null, "m_chooseButtonText");

		// SetHealth always addresses exactly three pips, so the array must have three entries.
		DebugUtils.Assert(m_healthImages.Length == 3, "m_healthImages != 3");
		for (int i = 0; i < 3; ++i)
		{
			DebugUtils.Assert(m_healthImages[i] != null, "m_healthImages");
		}
	}

	/// <summary>
	/// m_vehicleID is reset so Refresh resolves it again; without the application nothing is drawn.
	/// </summary>
	public void Init(string baseID)
	{
		m_vehicleBaseID = baseID;
		m_vehicleID = null;

		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}

		Refresh();
	}

	public void Refresh()
	{
		m_layers.Clear();

		string inventoryID, craftID, workshopID, hqID;
		// Only the first out value is kept in the field; if no owned copy exists, the craftable ID
		// is used so unowned vehicles still show.
		ConfigItem.GetItemState(m_vehicleBaseID, out m_vehicleID, out craftID, out workshopID, out hqID);

		if (m_vehicleID == null)
		{
			m_vehicleID = craftID;
		}

		ConfigVehicle vehicleItem = ConfigData.Inst.GetVehicle(m_vehicleID);
		ConfigItem itemItem = ConfigData.Inst.GetItem(m_vehicleID);

		m_nameText.text = LS.Format(itemItem.Text);
		m_levelText.text = ConfigItem.ParseLevel((m_vehicleID != null) ? m_vehicleID : craftID).ToString();
		m_descText.text = LS.Format(itemItem.Description);
		m_classImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + vehicleItem.GetVehicleClassIconName());

		// left
		m_itemRenderMain.Init(m_vehicleID, null);
		m_itemRenderMain.ManualUpdate();

		// right
		if (vehicleItem.UnitType == UnitType.Vehicle)
		{
			ConfigItem wpcfg = ConfigData.Inst.GetItem(vehicleItem.GetBaseAbility(0).ID);
			m_imageAbi.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + wpcfg.InventoryIcon);
			// The level shown is that of the owned copy of the ability's base ID, or of its
			// craftable ID if none is owned.
			ConfigItem.GetItemState(ConfigItem.ParseBaseID(wpcfg.ID), out inventoryID, out craftID, out workshopID, out hqID);
			inventoryID = (inventoryID != null) ? inventoryID : craftID;
			m_itemAbiLevelText.text = LS.Format("tr.lvl").ToUpper() + " " + ConfigItem.ParseLevel(inventoryID).ToString();
			m_itemAbiText.text = LS.Format(wpcfg.Text);
			m_imageAbi.enabled = true;
		}
		else
		{
			m_imageAbi.enabled = false;
		}

		// The weapon slot uses the vehicle's first base weapon, looked up both as weapon config
		// for the render and as item config for name and level.
		ConfigWeapon weaponItem = ConfigData.Inst.GetWeapon(vehicleItem.GetBaseWeapon(0).ID);
		ConfigItem vehicleConfigItem = ConfigData.Inst.GetItem(vehicleItem.GetBaseWeapon(0).ID);
		m_itemWpnText.text = LS.Format(vehicleConfigItem.Text);
		ConfigItem.GetItemState(ConfigItem.ParseBaseID(vehicleConfigItem.ID), out inventoryID, out craftID, out workshopID, out hqID);
		inventoryID = (inventoryID != null) ? inventoryID : craftID;
		m_itemWpnLevelText.text = LS.Format("tr.lvl").ToUpper() + " " + ConfigItem.ParseLevel(inventoryID).ToString();
		m_itemRenderWpn.Init(null, weaponItem);
		m_itemRenderWpn.ManualUpdate();

		// health and driver
		string uid = null;
		// A vehicle not in the garage leaves uid null, and that null is what the driver lookup
		// receives.
		StateVehicle sVeh = StateGarage.Inst.FindByID(m_vehicleID);
		if(sVeh != null)
		{
			uid = sVeh.ID;
		}

		StateDriver sDrv = StateConvoy.Inst.GetDriverForVehicleUID(uid);

		// Default button state; it switches to "selected" below only when this vehicle's driver is
		// the driver being equipped.
		m_chooseButtonText.text = LS.Get("tr.ui.button_item_choose");
		m_chooseButton.sprite = m_chooseSprite;

	

		// HQ drivers and the turret driver ID get no portrait or name on the card.
		if (sDrv != null && (sDrv.IsHQ() || sDrv.DriverID.Equals(UIPaths.DriverTurret)))
		{
			m_driverImage.enabled = false;
			m_driverName.enabled = false;
		}
		else
		{
			m_driverImage.enabled = true;
			m_driverName.enabled = true;

			if (sDrv != null && !string.IsNullOrEmpty(sDrv.DriverID))
			{
				var cDrv = ConfigData.Inst.GetItem(sDrv.DriverID);
				m_driverImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + cDrv.InventoryIconSmall);
				m_driverName.text = LS.Format(cDrv.Text);

				// In vehicle selection, the card whose current driver matches the selected driver
				// is marked as already chosen.
				if(UIGarageLayout.Instance.Mode == UIGarageLayout.GarageMode.SelectVehicle && UIGarageLayout.Instance.SelectedDriver != -1 && StateConvoy.Inst.Drivers[UIGarageLayout.Instance.SelectedDriver] != null && sDrv.DriverID == StateConvoy.Inst.Drivers[UIGarageLayout.Instance.SelectedDriver].DriverID)
				{
					m_chooseButtonText.text = LS.Get("tr.ui.button_item_selected");
					m_chooseButton.sprite = m_selectedSprite;
				}
			}
			else
			{
				m_driverImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + UIPaths.IconEmptyPortrait);
				m_driverName.text = LS.Get("tr.ui.garage_popup_nodriver");
			} 
		}

		// Health pips change only for vehicles present in the garage.
		if (sVeh != null)
		{
			SetHealth(sVeh.TrueHealth);
		}

		// Forcing the render skips the frame throttling, so a refreshed card updates at once.
		UpdateRenderImages(true);
		UIShowHideChildren.ShowHideChildren(this);
	}

	private void UpdateVehicleStats()
	{
		ConfigVehicle vehicleItem = ConfigData.Inst.GetVehicle(m_vehicleID);

		m_healthText.text = vehicleItem.Health.ToString();
		m_armorBar.SetBar(vehicleItem.Armor / MaxVehicleWeaponStatValue);
		// Speed is scaled against the global maximum from ConfigConsts rather than the fixed stat
		// maximum.
		m_speedBar.SetBar(vehicleItem.MaxSpeed / ConfigConsts.Inst.MaxVehicleSpeed);
	}

	protected void Update()
	{
		// Stats are reread from config each frame, so they stay current without calling Refresh.
		UpdateVehicleStats();
		UpdateRenderImages(false);
	}

	protected void UpdateRenderImages(bool force)
	{
		UpdateShader();

		bool vis = Visible;
		int divider = 1;
		// Devices below perf level 4 use a mask of 3 instead of 1, updating each card on a quarter
		// of frames instead of half.
		if(SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel < 4)
		{
			divider = 3;
		}

		// The mask spreads cards across frames by sibling index: with mask 3, a card at sibling
		// index 5 (5 & 3 = 1) updates only on frames 1, 5, 9 and so on.
		if ((transform.GetSiblingIndex() & divider) != (Time.frameCount & divider))
		{		
			vis = false;
		}

		if (force)
		{
			vis = true;
		}

		// Hidden cards and cards with no resolved vehicle never redraw the main render.
		if (!string.IsNullOrEmpty(m_vehicleID) && vis)
		{
			m_itemRenderMain.ManualUpdate();
		}
	}

	private void UpdateShader()
	{
		m_itemRenderMain.GrayScale(false);
	}

	public void ChooseClicked()
	{
		SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource, 1.0f);

		// Choosing needs both a resolved vehicle and a driver picked on the garage screen.
		DebugUtils.Assert(!string.IsNullOrEmpty(m_vehicleID), "vehicle can't be null");
		DebugUtils.Assert(UIGarageLayout.Instance.SelectedDriver != -1, "driver can't be null");

		StateVehicle svehicle = StateGarage.Inst.FindByID(m_vehicleID);
		DebugUtils.DevAssert(svehicle != null, "state vehicle is null");
		if (svehicle != null)
		{
			StateDriver sDriver = StateConvoy.Inst.Drivers[UIGarageLayout.Instance.SelectedDriver];

			// ** NOT ONLY DO ** remove selected truck and add the new truck.
			string previousUid = sDriver.IDVehicle;
			StateVehicle oldVehicle = StateGarage.Inst.FindByUID(previousUid);

			// During the tutorial levels, until the matching equip tracker is done, the tutorial
			// driver may only take the tutorial vehicle; any other choice changes nothing but
			// still goes back.
			bool doIt = true;
			if (StateData.Inst.Level <= MapTutorial.SecondVehicleLevel && !SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_vehicle.done") && sDriver != null && sDriver.DriverID.Equals(MapTutorial.SecondDriverID) && !m_vehicleID.StartsWith(MapTutorial.SecondVehicleBaseID))
			{
				doIt = false;
			}

			if (StateData.Inst.Level <= MapTutorial.ThirdVehicleLevel && !SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_third_vehicle.done") && sDriver != null && sDriver.DriverID.Equals(MapTutorial.ThirdDriverID) && !m_vehicleID.StartsWith(MapTutorial.ThirdVehicleBaseID))
			{
				doIt = false;
			}

			if (doIt)
			{
				// Choosing the vehicle the driver already drives does nothing.
				if (oldVehicle == null || m_vehicleID != oldVehicle.VehicleID)
				{
					// remove old one
					if (oldVehicle != null)
					{
						GameActivateVehicleCommand.DoIt(oldVehicle.VehicleID, false, -1);
					}

					// If another driver holds the chosen vehicle, it is taken from them and they
					// get this driver's old vehicle, so the two swap.
					StateDriver oldDriver = StateConvoy.Inst.GetDriverForVehicleID(svehicle.VehicleID);
					if (oldDriver != null)
					{
						GameActivateVehicleCommand.DoIt(svehicle.VehicleID, false, -1);

						if (oldVehicle != null)
						{
							int idx = StateConvoy.Inst.Drivers.FindIndex(item => item.DriverID == oldDriver.DriverID);
							GameActivateVehicleCommand.DoIt(oldVehicle.VehicleID, true, idx);
						}
					}

					// active truck
					int index = StateConvoy.Inst.Drivers.FindIndex(item => item.DriverID == sDriver.DriverID);
					GameActivateVehicleCommand.DoIt(svehicle.VehicleID, true, index);

					// Putting the tutorial vehicle on the tutorial driver completes the matching
					// tutorial steps.
					if (m_vehicleID.StartsWith(MapTutorial.SecondVehicleBaseID) && sDriver != null && sDriver.DriverID.Equals(MapTutorial.SecondDriverID))
					{
						TutorialEvents.NotifyTutorialCompleted("mt.equip_second_vehicle");
						TutorialEvents.NotifyTutorialCompleted("mt.garage.second_vehicle");
						TutorialEvents.NotifyTutorialCompleted("mt.camp_equip_vehicle");
						TutorialEvents.NotifyTutorialTryTrigger("mt.camp_equip_vehicle.back");
					}

					if (m_vehicleID.StartsWith(MapTutorial.ThirdVehicleBaseID) && sDriver != null && sDriver.DriverID.Equals(MapTutorial.ThirdDriverID))
					{
						TutorialEvents.NotifyTutorialCompleted("mt.equip_third_vehicle");
						TutorialEvents.NotifyTutorialCompleted("mt.garage.third_vehicle");
						TutorialEvents.NotifyTutorialCompleted("mt.camp_equip_third_vehicle");
					}
				}
			}
		}

		// Runs on every click, including gated or unchanged choices.
		UIShowHide.AuxChangeLayout("back", true);
	}

	/// <summary>
	/// Pip i is good when health exceeds i, so health 2 marks pips 0 and 1 good and pip 2 bad. Bad
	/// pips get false for their active state, except at health 0 where all three get true and show
	/// as bad.
	/// </summary>
	public void SetHealth(int health)
	{
		for (int i = 0; i < 3; ++i)
		{
			bool isGood = (health > i);
			m_healthImages[i].sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + ((isGood) ? UIPaths.IconVehicleLifeGood : UIPaths.IconVehicleLifeBad));
			m_healthImages[i].color = (isGood) ? SingletonMono<ColorManager>.Instance.VehicleHealthGood : SingletonMono<ColorManager>.Instance.VehicleHealthBad;
			m_healthImages[i].gameObject.SetActiveIfNotActive((health == 0) ? true : isGood);
		}
	}

	/// <summary>
	/// Explicit interface implementation that hands UIShowHideChildren this component's own
	/// GameObject.
	/// </summary>
	GameObject UIShowHideChildrenLayerIfc.gameObject
	{
		get { return base.gameObject; }
	}
}
