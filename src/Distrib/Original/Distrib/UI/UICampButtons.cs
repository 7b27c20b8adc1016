/*
 * Drives the camp unit panel. Init stores a UICamp.CampUnit and then either rebuilds at once, or
 * fades the five CanvasGroup sections out, rebuilds when the fade-out completes and fades them
 * back in. Rebuild resets every widget to hidden, then fills the vehicle, weapon, ability, driver
 * and repair widgets from the unit's state and config data. It also records the driver slot index,
 * the selected vehicle and the repair state that later calls use. Update polls an active repair
 * countdown and calls Rebuild when the timer runs out or the vehicle's health changes. The click
 * handlers read that recorded state to pick garage modes and switch layouts, and a flag pairs each
 * push of the repair tutorial with one pop.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UICampButtons : SingletonMonoUI<UICampButtons>
{
	private const float TweenTimeGroup0 = 0.1f;
	private const float TweenTimeGroup1 = 0.3f;
	private const float TweenTimeGroup2 = 0.5f;

	/// <summary>
	/// Number of CanvasGroup sections faded together. m_tweenCount counts both fade phases against
	/// this value, so it must match the number of LeanTween.alpha calls in Init and in Reveal.
	/// </summary>
	private const int NumTweens = 5;

	[SerializeField] private Text m_vehicleNameText;
	[SerializeField] private Text m_vehicleLevelText;
	[SerializeField] private Image m_vehicleClassImage;
	[SerializeField] private Text m_weaponNameText;
	[SerializeField] private Text m_weaponLevelText;
	[SerializeField] private Image m_weaponClassImage;

	[SerializeField] private GameObject m_vehicleStats;
	[SerializeField] private GameObject m_weaponStats;

	[SerializeField] private UIUnitStatBar m_armBar;
	[SerializeField] private Text m_hltText;
	[SerializeField] private UIUnitStatBar m_spdBar;
	[SerializeField] private Text m_weaponDamageText;
	[SerializeField] private UIUnitStatBar m_weaponPenetratioBar;
	[SerializeField] private UIUnitStatBar m_weaponRangeBar;
	[SerializeField] private UIUnitStatBar m_weaponAccuracyBar;

	[SerializeField] private GameObject m_vehicleName;
	[SerializeField] private GameObject m_weaponName;
	[SerializeField] private Image m_driverImage;
	[SerializeField] private Image m_addDriverImage;
	[SerializeField] private GameObject m_vehicleNotification;
	[SerializeField] private Text m_driverName;
	[SerializeField] private Text m_driverStat;
	[SerializeField] private Image m_addVehicleImage;

	[SerializeField] private UIItemRender m_vehicleRender;
	[SerializeField] private UIItemRender m_weaponRender;
	[SerializeField] private Image m_abilityImage;
	[SerializeField] private Text m_abilityName;

	[SerializeField] private UIDisableHelper m_driverButtonHelper;
	[SerializeField] private UIDisableHelper m_vehicleButtonHelper;
	[SerializeField] private UIDisableHelper m_weaponButtonHelper;
	[SerializeField] private UIDisableHelper m_abilityButtonHelper;
	[SerializeField] private UIDisableHelper m_repairButtonHelper;

	[SerializeField] private GameObject m_buttons;

	[SerializeField] Text m_infoText;
	[SerializeField] Text m_repairTimer;

	private Sprite m_emptyImage;

	[SerializeField] GameObject m_repairStart;

	[SerializeField] RectTransform m_healthbars;
	public RectTransform Healthbars { get { return m_healthbars; } }

	/// <summary>
	/// Driver slot parsed in Rebuild. The value -1 means no driver slot applies, and DriverClicked
	/// and VehicleClicked then do nothing.
	/// </summary>
	private int m_driverIndex = -1;
	private StateVehicle m_stateVehicle;
	private UICamp.CampUnit m_campUnit;
	/// <summary>
	/// Tweens still running: 0 when idle, NumTweens+1 to NumTweens*2 while fading out, and
	/// NumTweens or less while fading in, by which point the panel content has already been
	/// rebuilt.
	/// </summary>
	private int m_tweenCount = 0;

	/// <summary>
	/// Set by Rebuild when a repairable vehicle is below max health. Update polls the repair timer
	/// only while this is true.
	/// </summary>
	private bool m_repairActive = false;
	/// <summary>
	/// Health seen at the last Rebuild. Update compares it with the live value to detect a repair
	/// step.
	/// </summary>
	private int m_repairCurrentHealth;

	private string m_repairVehicleUid;
	public string RepairVehicleUid { get { return m_repairVehicleUid; } }

    /// <summary>
    /// Set only when the vehicle is at zero health with repair time left. RepairClicked opens the
    /// premium repair popup only when this is positive.
    /// </summary>
    private int m_repairAmount = 0;

	/// <summary>
	/// Records whether tc.camp_repair_tutorial is pushed, so it is pushed once and popped once,
	/// including when the panel is disabled.
	/// </summary>
	private bool m_campRepairTutorialPushed = false;

	/// <summary>
	/// Applied to m_vehicleNotification on the next Rebuild. ShowNotification sets it and
	/// VehicleClicked clears it.
	/// </summary>
	private bool m_showNotification = false;

	 public UIItemRender VehicleRender 
	 { 
		 get { return m_vehicleRender; } 
	 }
	 
	 public UIItemRender WeaponRender 
	 { 
		 get { return m_weaponRender; } 
	 }

	protected override void  Awake()
	{
		base.Awake();

		DebugUtils.Assert(m_vehicleNameText != null, "m_vehicleNameText");
		DebugUtils.Assert(m_vehicleLevelText != null, "m_vehicleLevelText");
		DebugUtils.Assert(m_weaponNameText != null, "m_vehicleNameText");
		DebugUtils.Assert(m_weaponLevelText != null, "m_weaponLevelText");

		DebugUtils.Assert(m_vehicleStats != null, "m_vehicleStats");
		DebugUtils.Assert(m_weaponStats != null, "m_weaponStats");

		DebugUtils.Assert(m_armBar != null, "m_armBar");
		DebugUtils.Assert(m_hltText != null, "m_hltText");
		DebugUtils.Assert(m_spdBar != null, "m_spdBar");
		DebugUtils.Assert(m_weaponDamageText != null, "m_weaponDamageText");
		DebugUtils.Assert(m_weaponPenetratioBar != null, "m_weaponPenetratioBar");
		DebugUtils.Assert(m_weaponRangeBar != null, "m_weaponRangeBar");
		DebugUtils.Assert(m_weaponAccuracyBar != null, "m_weaponAccuracyBar");

		DebugUtils.Assert(m_vehicleName != null, "m_vehicleName");
		DebugUtils.Assert(m_weaponName != null, "m_weaponName");
		DebugUtils.Assert(m_driverImage != null, "m_driverImage");
		DebugUtils.Assert(m_addDriverImage != null, "m_addDriverImage");
		DebugUtils.Assert(m_driverName != null, "m_driverName");
		DebugUtils.Assert(m_driverStat != null, "m_driverStat");
		DebugUtils.Assert(m_addVehicleImage != null, "m_addVehicleImage");
		DebugUtils.Assert(m_vehicleNotification != null, "m_vehicleNotification");

		DebugUtils.Assert(m_vehicleRender != null, "m_vehicleRender");
		DebugUtils.Assert(m_weaponRender != null, "m_weaponRender");
		DebugUtils.Assert(m_abilityImage != null, "m_abilityImage");
		DebugUtils.Assert(m_abilityName != null, "m_abilityName");

		DebugUtils.Assert(m_driverButtonHelper != null, "m_driverButtonHelper");
		DebugUtils.Assert(m_vehicleButtonHelper != null, "m_vehicleButtonHelper");
		DebugUtils.Assert(m_weaponButtonHelper != null, "m_weaponButtonHelper");
		DebugUtils.Assert(m_abilityButtonHelper != null, "m_abilityButtonHelper");
		DebugUtils.Assert(m_repairButtonHelper != null, "m_repairButtonHelper");

		DebugUtils.Assert(m_buttons != null, "m_buttons");
		DebugUtils.Assert(m_infoText != null, "m_infoText");

		DebugUtils.Assert(m_healthbars != null, "m_healthbars");

		DebugUtils.Assert(m_repairTimer != null, "m_repairTimer");
		DebugUtils.Assert(m_repairStart != null, "m_repairStart");

		m_emptyImage = SpriteStash.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + UIPaths.IconEmpty);
	}

	void OnEnable()
	{
		m_repairActive = false;

		// OnDisable can cancel fades midway, so every section is forced back to full opacity.
		RevealAll();
	}

	void OnDisable()
	{
		if (m_campRepairTutorialPushed)
		{
			TutorialEvents.NotifyTutorialPop("tc.camp_repair_tutorial");	
			m_campRepairTutorialPushed = false;
		}

		// Cancelling stops the OnTweenComplete callbacks, so the counter must be zeroed below.
		// Otherwise the next Init would wait for tweens that never finish.
		LeanTween.cancel(m_vehicleName);
		LeanTween.cancel(m_weaponName);
		LeanTween.cancel(m_vehicleStats);
		LeanTween.cancel(m_weaponStats);
		LeanTween.cancel(m_buttons);
		m_tweenCount = 0;
	}

	/// <summary>
	/// The unit is stored first, so a fade-out already in progress rebuilds with the newest unit
	/// when it completes.
	/// </summary>
	public void Init(UICamp.CampUnit campUnit, bool animate)
	{
		gameObject.SetActive(true);
		m_campUnit = campUnit;

		if (animate)
		{
			if (m_tweenCount == 0)
			{
				// Each of the five fade-outs and the later five fade-ins decrements the counter
				// once. When the fade-outs finish, the count reaches NumTweens and OnTweenComplete
				// rebuilds and fades back in. Durations are 0.05, 0.05, 0.15, 0.15 and 0.25
				// seconds.
				m_tweenCount = NumTweens * 2;
				LeanTween.alpha(m_vehicleName.GetComponent<CanvasGroup>(), 0.0f, TweenTimeGroup0 * 0.5f).setFrom(1.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeOutQuad);
				LeanTween.alpha(m_weaponName.GetComponent<CanvasGroup>(), 0.0f, TweenTimeGroup0 * 0.5f).setFrom(1.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeOutQuad);
				LeanTween.alpha(m_vehicleStats.GetComponent<CanvasGroup>(), 0.0f, TweenTimeGroup1 * 0.5f).setFrom(1.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeOutQuad);
				LeanTween.alpha(m_weaponStats.GetComponent<CanvasGroup>(), 0.0f, TweenTimeGroup1 * 0.5f).setFrom(1.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeOutQuad);
				LeanTween.alpha(m_buttons.GetComponent<CanvasGroup>(), 0.0f, TweenTimeGroup2 * 0.5f).setFrom(1.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeOutQuad);
			}
			else if (m_tweenCount <= NumTweens)
			{
				Rebuild();
			}
		}
		else if (m_tweenCount <= NumTweens)
		{
			Rebuild();
		}
	}

	private void OnTweenComplete()
	{
		--m_tweenCount;
		// Equals NumTweens only once, when the last fade-out ends. Fade-in completions then count
		// from 4 down to 0 and never match.
		if (m_tweenCount == NumTweens)
		{
			Rebuild();
			Reveal();
		}
	}

	private void Reveal()
	{
		// Already NumTweens when called from OnTweenComplete. Setting it keeps the counter
		// consistent with the five fade-ins started here.
		m_tweenCount = NumTweens;
		LeanTween.alpha(m_vehicleName.GetComponent<CanvasGroup>(), 1.0f, TweenTimeGroup0 * 0.5f).setFrom(0.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeInQuad);
		LeanTween.alpha(m_weaponName.GetComponent<CanvasGroup>(), 1.0f, TweenTimeGroup0 * 0.5f).setFrom(0.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeInQuad);
		LeanTween.alpha(m_vehicleStats.GetComponent<CanvasGroup>(), 1.0f, TweenTimeGroup1 * 0.5f).setFrom(0.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeInQuad);
		LeanTween.alpha(m_weaponStats.GetComponent<CanvasGroup>(), 1.0f, TweenTimeGroup1 * 0.5f).setFrom(0.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeInQuad);
		LeanTween.alpha(m_buttons.GetComponent<CanvasGroup>(), 1.0f, TweenTimeGroup2 * 0.5f).setFrom(0.0f).setOnComplete(OnTweenComplete).setEase(LeanTweenType.easeInQuad);
	}

	private void RevealAll()
	{
		m_vehicleName.GetComponent<CanvasGroup>().alpha = 1.0f;
		m_weaponName.GetComponent<CanvasGroup>().alpha = 1.0f;
		m_vehicleStats.GetComponent<CanvasGroup>().alpha = 1.0f;
		m_weaponStats.GetComponent<CanvasGroup>().alpha = 1.0f;
		m_buttons.GetComponent<CanvasGroup>().alpha = 1.0f;
	}

	/// <summary>
	/// Every widget is first reset to hidden or empty and every button hidden, then re-enabled by
	/// the branches below. A branch that does not apply therefore leaves its widgets cleared of any
	/// previous unit.
	/// </summary>
	private void Rebuild()
	{
		bool haveDriver = m_campUnit.stateDriver != null && !string.IsNullOrEmpty(m_campUnit.stateDriver.DriverID);
		bool haveDriverBunkerTop = haveDriver && m_campUnit.stateDriver.DriverID.Equals(UIPaths.DriverTurret);
		// A driver state with an empty ID on an unlocked unit counts as an open slot. Locked units
		// and units without a driver state count as neither.
		bool noDriver = m_campUnit.stateDriver != null && string.IsNullOrEmpty(m_campUnit.stateDriver.DriverID) && !m_campUnit.locked;

		bool repairTutorialEnabled = false;

		m_driverIndex = -1;
		m_stateVehicle = null;
		m_vehicleName.SetActive(false);
		m_weaponName.SetActive(false);
		m_addVehicleImage.enabled = false;
		m_vehicleRender.gameObject.SetActive(false);
		m_weaponRender.gameObject.SetActive(false);
		m_vehicleStats.SetActive(false);
		m_weaponStats.SetActive(false);
		m_addDriverImage.enabled = false;
		m_driverImage.sprite = m_emptyImage;
		m_driverImage.enabled = false;
		m_driverName.text = null;
		m_weaponNameText.text = null;
		m_weaponLevelText.text = null;
		m_abilityImage.enabled = false;
		m_abilityImage.sprite = m_emptyImage;
		m_abilityName.text = null;

		// The driver button is hidden on locked or bunker units, and disabled otherwise until a
		// driver or vehicle branch enables it.
		m_driverButtonHelper.gameObject.SendMessage(m_campUnit.locked ? "Hide" : (m_campUnit.bunker ? "Hide" : "Disable"));
		m_vehicleButtonHelper.gameObject.SendMessage("Hide");
		m_weaponButtonHelper.gameObject.SendMessage("Hide");
		m_abilityButtonHelper.gameObject.SendMessage("Hide");
		m_repairButtonHelper.gameObject.SendMessage("Hide");

		m_repairStart.SetActive(false);

		m_vehicleNotification.SetActiveIfNotActive(m_showNotification);

		m_repairAmount = 0;
		m_repairActive = false;

		m_driverStat.enabled = false;

		// The locked text shows only for locked units. Later branches may reuse m_infoText for the
		// bunker or no-driver message, and the last one to run wins.
		m_infoText.gameObject.SetActive(m_campUnit.locked);
		m_infoText.text = LS.Format("tr.ui.map_button.camp_locked_0", m_campUnit.level);

		if (m_campUnit.stateVehicle != null)
		{
			ConfigWeapon configWeapon = null;

			m_vehicleName.SetActive(true);

			ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(m_campUnit.stateVehicle.VehicleID);
			DebugUtils.DevAssert(configVehicle != null, "configVehicle null");
			if (configVehicle != null)
			{
				ConfigItem configItem = ConfigData.Inst.GetItem(m_campUnit.stateVehicle.VehicleID);

				if (configItem != null)
				{
					m_vehicleStats.SetActive(true);
					m_vehicleNameText.text = LS.Format(configItem.Text);
					m_vehicleLevelText.text = LS.Get("tr.lvl") + " " + ConfigItem.ParseLevel(m_campUnit.stateVehicle.VehicleID).ToString();
					m_vehicleClassImage.sprite = SpriteStash.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + configVehicle.GetVehicleClassIconName());

					// Armor, penetration and accuracy bars treat 100 as full. Speed and range are
					// divided by config maxima.
					m_armBar.SetBar(configVehicle.Armor / 100.0f);

					float vehicleHealth = configVehicle.Health;
					bool showVehicleHealthPenalty = false;
					// At zero health the displayed health is scaled by the repair penalty. For
					// example, Health 200 with VehicleRepairHealthPenalty 0.75 gives 200 - 200 *
					// 0.25 = 150, shown in the bad-health colour.
					if (m_campUnit.stateVehicle.TrueHealth == 0)
					{
						vehicleHealth -= (configVehicle.Health * (1.0f - ConfigConsts.Inst.VehicleRepairHealthPenalty));
						showVehicleHealthPenalty = true;
					}
					m_hltText.text = ((int)vehicleHealth).ToString();
					m_hltText.color = showVehicleHealthPenalty ? ColorManager.Instance.VehicleHealthBad : ColorManager.Instance.VehicleStatsColor;

					m_spdBar.SetBar(configVehicle.MaxSpeed / ConfigConsts.Inst.MaxVehicleSpeed);
				}

				// Set only when the vehicle config exists. WeaponClicked and AbilityClicked
				// require it.
				m_stateVehicle = m_campUnit.stateVehicle;
				m_vehicleButtonHelper.gameObject.SendMessage("Enable");
				m_weaponButtonHelper.gameObject.SendMessage("Enable");

				// Only Vehicle units get driver and ability buttons. Other unit types hide the
				// ability button.
				if (configVehicle.UnitType == UnitType.Vehicle)
				{
					m_driverButtonHelper.gameObject.SendMessage("Enable");
					m_abilityButtonHelper.gameObject.SendMessage("Enable");
				}
				else
				{
					m_abilityButtonHelper.gameObject.SendMessage("Hide");
				}

				// Repair is offered only for non-HQ vehicles. The button stays disabled unless the
				// vehicle is at zero health and still has repair time left.
				if (configVehicle.UnitType == UnitType.Vehicle && configVehicle.Class != VehicleClass.Hq)
				{
					m_repairButtonHelper.gameObject.SendMessage("Disable");

					float repairTimeLeft = m_campUnit.stateVehicle.TotalRepairTimeLeft;
					int currentHealth = m_campUnit.stateVehicle.TrueHealth;
					if (currentHealth == 0 && repairTimeLeft > 0.0f)
					{
						m_repairVehicleUid = m_campUnit.stateVehicle.ID;

						m_repairAmount = m_campUnit.stateVehicle.TrueRepairAmount;

	                	m_repairButtonHelper.gameObject.SendMessage("Enable");

						m_repairStart.SetActive(true);

						repairTutorialEnabled = true;
					}

					// Any health below max keeps Update polling, even when the repair button stays
					// disabled.
					m_repairActive = currentHealth < m_campUnit.stateVehicle.MaxHealth;
					m_repairCurrentHealth = currentHealth;
				}
			}

			string weaponId = m_campUnit.stateVehicle.GetEquipedWeapon();
			if (!string.IsNullOrEmpty(weaponId))
			{
				m_weaponName.SetActive(true);

				configWeapon = ConfigData.Inst.GetWeapon(weaponId);
				ConfigItem configItem = ConfigData.Inst.GetItem(weaponId);
				m_weaponNameText.text = LS.Get(configItem.Text);
				m_weaponLevelText.text = LS.Get("tr.lvl") + " " + ConfigItem.ParseLevel(weaponId).ToString();
				m_weaponClassImage.sprite = SpriteStash.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configWeapon.GetWeaponTypeIconName());

				m_weaponStats.SetActive(true);

				m_weaponDamageText.text = configWeapon.HitForce.ToString();
				m_weaponPenetratioBar.SetBar(configWeapon.Penetration / 100.0f);
				m_weaponRangeBar.SetBar(configWeapon.AttackRange / ConfigConsts.Inst.MaxWeaponAttackRange);
				m_weaponAccuracyBar.SetBar(configWeapon.Accuracy / 100.0f);
			}

			m_vehicleRender.gameObject.SetActive(true);
			// configWeapon is null here when no weapon is equipped, and the weapon render then
			// stays hidden.
			m_vehicleRender.Init(m_campUnit.stateVehicle.VehicleID, configWeapon);
			m_vehicleRender.ManualUpdate();

			if (configWeapon != null)
			{
				m_weaponRender.gameObject.SetActive(true);
				m_weaponRender.Init(null, configWeapon);
				m_weaponRender.ManualUpdate();
			}

			string abilityId = m_campUnit.stateVehicle.GetEquipedAbility();
			if (!string.IsNullOrEmpty(abilityId))
			{
				ConfigItem configItem = ConfigData.Inst.GetItem(abilityId);
				m_abilityImage.sprite = SpriteStash.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIconSmall);
				m_abilityName.text = LS.Get(configItem.Text);
				m_abilityImage.enabled = true;
			}
		}
		else
		{
			// With no vehicle, the add-vehicle prompt shows only when a driver is assigned.
			m_addVehicleImage.enabled = haveDriver;

			if (m_campUnit.bunker && !m_campUnit.locked)
			{
				m_infoText.gameObject.SetActive(true);
				m_infoText.text = LS.Get("tr.ui.map_button.camp_build_bunker");
			}
		}

		// Turret drivers get no portrait or stat line.
		if (haveDriver && !haveDriverBunkerTop)
		{
			ConfigItem configItem = ConfigData.Inst.GetItem(m_campUnit.stateDriver.DriverID);
			ConfigDriver configDriver = ConfigData.Inst.GetDriver(configItem.ID);

			m_driverImage.sprite = SpriteStash.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + configItem.InventoryIcon);
			m_driverName.text = LS.Format(configItem.Text);
			// The stat key uses the lower-cased enum name; for example, an enum value named Speed
			// would give tr.driver_stat.speed. The driver's value text follows it.
			m_driverStat.text = LS.Get(string.Format("tr.driver_stat.{0}", configDriver.Stat.ToString().ToLower())) + " " + LS.Get(configDriver.ValueText);

			m_driverStat.enabled = true;
			m_driverImage.enabled = true;

			m_vehicleButtonHelper.gameObject.SendMessage("Enable");
			m_driverButtonHelper.gameObject.SendMessage("Enable");
		}
		else if (noDriver && !haveDriverBunkerTop)
		{
			m_driverButtonHelper.gameObject.SendMessage("Enable");
			m_driverImage.enabled = false;
			m_driverStat.enabled = false;
			m_addDriverImage.enabled = true;

			m_infoText.gameObject.SetActive(true);
			m_infoText.text = LS.Get("tr.ui.map_button.camp_no_driver");
		}

		// Any driver state, including an open slot or a turret, records its slot so the driver and
		// vehicle buttons open the right one.
		if (haveDriver || noDriver || haveDriverBunkerTop)
		{
			if (!int.TryParse(m_campUnit.stateDriver.SlotIdx, out m_driverIndex))
			{
				DebugUtils.DevAssert(false, "invalid slot");
			}
		}

		// While a repair is available, the tutorial context is pushed once and its trigger fires
		// on each rebuild. The context is popped once the repair is no longer available.
		if (repairTutorialEnabled)
		{
			if (!m_campRepairTutorialPushed)
			{
				TutorialEvents.NotifyTutorialPush("tc.camp_repair_tutorial");	
				m_campRepairTutorialPushed = true;
			}

			TutorialEvents.NotifyTutorialTrigger("mt.camp_repair_vehicle");
		}
		else if (m_campRepairTutorialPushed)
		{
			TutorialEvents.NotifyTutorialPop("tc.camp_repair_tutorial");	
			m_campRepairTutorialPushed = false;
		}
	}

	void Update()
	{
		// Nothing runs until the GameApplication singleton exists.
		if (SingletonMonoPersistent<GameApplication>.Created)
		{		
			if (m_campUnit != null &&  m_campUnit.stateVehicle != null && m_repairActive)
			{
				float timeToNext = m_campUnit.stateVehicle.RepairTimeToNext;

				if (timeToNext > 0)
				{
					// The countdown shows whole seconds rounded to nearest, so 12.6 becomes 13.
					m_repairTimer.text = Utilities.TimeToString(Mathf.RoundToInt(timeToNext));
				}

				// Rebuild refreshes m_repairActive and m_repairCurrentHealth, so polling stops
				// once the vehicle reaches max health.
				if (timeToNext <= 0 || m_repairCurrentHealth != m_campUnit.stateVehicle.TrueHealth)
				{
					Rebuild();
				}
			}
			else
			{
				m_repairTimer.text = "--:--";
			}

			// Escape acts as Back on any layout other than map.
			if (UIShowHide.CurrentLayout != "map" && Input.GetKeyDown(KeyCode.Escape))
			{
				BackClicked();
			}
		}
	}

	public void DriverClicked()
	{
		// The driver popup opens only after the third-vehicle tutorial tracker is done or the
		// player level is above MapTutorial.ThirdVehicleLevel.
		if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_third_vehicle.done") || StateData.Inst.Level > MapTutorial.ThirdVehicleLevel)
		{
			if (m_driverIndex != -1)
			{
				SingletonMono<MapMain>.Instance.ClickSound();
				UIShowHide.AuxChangeLayout("driverPopup", true);
				SingletonMono<UIDriverPopup>.Instance.SetSlot (m_driverIndex);
			}
		}
	}

	public void VehicleClicked()
	{
		// Clears the flag only; the indicator itself updates on the next Rebuild.
		m_showNotification = false;
		if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.second_vehicle_built"))
		{
			TutorialEvents.NotifyTutorialCompleted("mt.equip_second_vehicle.1");
		}
		
		if (m_driverIndex != -1)
		{
			Debug.Assert (StateConvoy.Inst.Drivers.Count > m_driverIndex, "UICampButton - driver index out of range");
			SingletonMono<MapMain>.Instance.ClickSound();
			// m_driverIndex indexes the convoy's driver list. A turret driver opens the garage in
			// turret mode with the bunker filter.
			StateDriver stateDriver = StateConvoy.Inst.Drivers[m_driverIndex];
			if (stateDriver.DriverID.Equals(UIPaths.DriverTurret))
			{
				SingletonMonoUI<UIGarageLayout>.Instance.Mode = UIGarageLayout.GarageMode.SelectTurret;
				UIGarageFilter.SetCurrent(GarageFilter.Bunker);
			}
			else
			{
				SingletonMonoUI<UIGarageLayout>.Instance.Mode = UIGarageLayout.GarageMode.SelectVehicle;
				UIGarageFilter.SetCurrent(GarageFilter.Active);
			}

			SingletonMonoUI<UIGarageLayout>.Instance.SelectedDriver = m_driverIndex;
			UIShowHide.AuxChangeLayout("garage", true);
		}
	}

	public void WeaponClicked()
	{
		// m_stateVehicle is null unless Rebuild found a vehicle config.
		if (m_stateVehicle != null)
		{
			SingletonMono<MapMain>.Instance.ClickSound();

			SingletonMonoUI<UIGarageLayout>.Instance.Mode = UIGarageLayout.GarageMode.SelectVehicle;
			UIGarageVehiclePanel.SelectedVehicleID = m_stateVehicle.VehicleID;

			UIShowHide.AuxChangeLayout("garageWeapon", true);
		}
	}

	public void AbilityClicked()
	{
		if (m_stateVehicle != null)
		{
			SingletonMono<MapMain>.Instance.ClickSound();

			SingletonMonoUI<UIGarageLayout>.Instance.Mode = UIGarageLayout.GarageMode.SelectVehicle;
			UIGarageVehiclePanel.SelectedVehicleID = m_stateVehicle.VehicleID;

			UIShowHide.AuxChangeLayout("garageAbility", true);
		}
	}

	public void RepairClicked()
	{
		SingletonMono<MapMain>.Instance.ClickSound();

		TutorialEvents.NotifyTutorialCompleted("mt.camp_repair_vehicle");

		// Rebuild runs first so m_repairAmount reflects the current state before deciding whether
		// to open the popup.
		Rebuild();

        if (m_repairAmount > 0)
        {
            UIShowHide.AuxChangeLayout("premiumRepairPopUp", true);
        }
	}

	public void BackClicked()
	{
		SingletonMono<UIMap>.Instance.ClickSound();

		if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_vehicle"))
		{
			TutorialEvents.NotifyTutorialCompleted("mt.camp_equip_vehicle.back");
		}

		UIShowHide.AuxChangeLayout("back", true);
	}

	public void ShowNotification() 
	{
		m_showNotification = true;
	}
}
