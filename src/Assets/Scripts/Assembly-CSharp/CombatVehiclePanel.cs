/*
 * Drives one HUD panel for a friendly combat vehicle: portrait render, class icon, a health bar
 * with hit flash, a selection highlight, and an ability button with cost, cooldown and use count.
 * The manager calls Init with the vehicle. Update then waits for the combat map to be built, skips
 * one more frame, and runs DelayedInit once before doing its per-frame refreshes. The
 * OnAbilityActivated event moves the ability state from Ready to Used, and Update turns Used into
 * None by hiding the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatVehiclePanel:MonoBehaviour {
    public enum UIAbilityState {
        None,
        Ready,
		Active,
		Used
    }

    #region Private Components
    [SerializeField] Image              m_vehicleIcon;
    [SerializeField] Image              m_vehicleSelectedHighlight;
    [SerializeField] Image              m_abilityIcon;
    [SerializeField] Image              m_abilityAvailableHighlight;
    [SerializeField] Image              m_vehicleClassIcon;
    [SerializeField] Image              m_weaponTypeIcon;
    [SerializeField] GameObject         m_cancelButton;
	[SerializeField] Image				m_abilityCost;

    [SerializeField] GameObject         m_abilityButton;
    [SerializeField] GameObject         m_healthbar;
    [SerializeField] Image              m_healthbar_fg;
    [SerializeField] Image				m_healthbar_hit;

    [SerializeField] UIItemRender       m_vehicleRender;
	[SerializeField] GameObject			m_healthIcon;
    #endregion
    #region Private Data
    private Sprite                      m_selectedVehicleIcon;
    private Sprite                      m_unselectedVehicleIcon;
    private Sprite                      m_selectedAbilityIcon;
    private Sprite                      m_unselectedAbilityIcon;
    /// <summary>
    /// Time.time at which the running ability ends; IsAbilityActive compares against it.
    /// </summary>
    private float                       m_timeToAbilityOver = 0f;
    private CombatVehiclePanelManager   m_manager;
    private bool						m_isSelected = false;
    private UIAbilityState				m_abilityState = UIAbilityState.None;
    private CombatVehicle               m_vehicleRef;
	private int							m_numAbilitiesAvail = 0;
	private float						m_prevHealth = 0f;
	private float						m_healthHitTime = 0f;
    /// <summary>
    /// Starts true so that an ability already available on the first update does not trigger the
    /// bounce animation.
    /// </summary>
    private bool						m_prevAbilityAvailHighlight = true;

	private bool						m_go = false;
	private bool						m_initialized = false;
	/// <summary>
	/// MinValue lets the first ability click pass the 0.5 s debounce.
	/// </summary>
	private float						m_lastClickTime = float.MinValue;
    #endregion
    #region Properties
    private bool IsAbilityActive {
        get {
            return (m_timeToAbilityOver > Time.time);
        }
    }

    public CombatVehicle VehicleReference {
        get {
            return m_vehicleRef;
        }
    }
    #endregion
    #region Unity Functions
    protected void Awake() {
        DebugUtils.Assert(m_vehicleIcon != null, "m_vehicleIcon");
        DebugUtils.Assert(m_abilityIcon != null, "m_abilityIcon");
        DebugUtils.Assert(m_abilityButton != null, "m_abilityButton");
        DebugUtils.Assert(m_healthbar != null, "m_healthbar");
        DebugUtils.Assert(m_healthbar_fg != null, "m_healthbar_fg");
        DebugUtils.Assert(m_healthbar_hit != null, "m_healthbar_hit");
        DebugUtils.Assert(m_vehicleRender != null, "m_vehicleRender");
        DebugUtils.Assert(m_healthIcon != null, "m_healthIcon");

        m_healthbar.SetActive(false);

		// Each panel gets its own copy of the material, so the _Health and _Color values set in
		// Update do not affect other panels.
		m_healthbar_fg.material = new Material(m_healthbar_fg.material); 
   }

    protected void OnEnable() {
        UICombatEvents.OnAbilityActivated += OnAbilityActivated;
		m_cancelButton.SetActive(false);
    }

    protected void OnDisable() {
        UICombatEvents.OnAbilityActivated -= OnAbilityActivated;
    }
    protected void Update() {
		// Runs in three phases: wait until the map is built, spend one frame setting m_go, then
		// run DelayedInit once on the next frame before any per-frame work.
		if(!SingletonMono<CombatBuilder>.Instance.MapBuilt && !m_go) {
			return;
		} else if(SingletonMono<CombatBuilder>.Instance.MapBuilt && !m_go) {
			m_go = true; //Give Unity a frame or two to update the UI before we do our magic. D-: !
			return;
		} else if(!m_initialized) {
			DelayedInit();
			m_initialized = true;
		}

		m_healthIcon.SetActiveIfNotActive(m_vehicleRef.DamagedVehicle);

		UpdateAbilityButton();

		// The health bar shows only for a damaged vehicle and is hidden while the cancel button is
		// up.
		m_healthbar.SetActive((m_vehicleRef.Health < m_vehicleRef.OriginalHealth) && !m_cancelButton.activeSelf);
        m_healthbar_fg.material.SetFloat("_Health", m_vehicleRef.NormalizedHealthAnimated);
        m_healthbar_fg.material.SetColor("_Color", SingletonMono<CombatUIController>.Instance.HBGradient.Evaluate(m_vehicleRef.NormalizedHealthAnimated));
		// Any drop in animated health since the last frame restarts a 0.5 s hit-flash window.
		if(m_vehicleRef.NormalizedHealthAnimated < m_prevHealth) {
			m_healthHitTime = Time.time + 0.5f;
		}

		if(Time.time < m_healthHitTime) {
			// Toggles every 0.2 s of unscaled time. At 1.1 s the quotient is 5 (odd), so the hit
			// image shows; at 1.3 s it is 6 (even), so it hides.
			m_healthbar_hit.enabled = ( ((int)((Time.unscaledTime)/0.2f) & 1) == 0 ? false : true);
		} else {
			m_healthbar_hit.enabled = false;
		}

		m_prevHealth = m_vehicleRef.NormalizedHealthAnimated;
    }
    #endregion
    #region Public Functions

    /// <summary>
    /// Only stores the vehicle; the rest of setup waits for DelayedInit, so this must be called
    /// before the map finishes building.
    /// </summary>
    public void Init(CombatVehicle vehicleRef) {
		m_vehicleRef = vehicleRef;
    }

	public void DelayedInit() {
		m_manager = SingletonMono<CombatVehiclePanelManager>.Instance;
		m_vehicleRef.CombatVehiclePanel = this;
		UpdateVehicleImage();
		
		DebugUtils.Assert(m_vehicleRef != null, "m_vehicleRef");
		DebugUtils.Assert(m_manager != null, "m_manager");

		if(m_vehicleRef.HasAbility()) {
			m_abilityState = UIAbilityState.Ready;

			ConfigItem abilityConfig = ConfigData.Inst.GetItem(m_vehicleRef.ConfigAbility.ID);
			m_unselectedAbilityIcon = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + abilityConfig.InventoryIcon);
			m_selectedAbilityIcon = m_unselectedAbilityIcon;
			m_abilityIcon.sprite = m_selectedAbilityIcon;

			m_numAbilitiesAvail = m_vehicleRef.ConfigAbility.TotalAvailable;
			// The cost icon path comes from formatting the ability cost into the energy-flash icon
			// name.
			m_abilityCost.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_HUD_ICONS + string.Format(UIPaths.IconEnergyFlash, m_vehicleRef.ConfigAbility.Cost));
			
		} else {
			m_abilityState = UIAbilityState.None;
			m_abilityButton.gameObject.SetActive(false);
		}

		string vehicleClassIconName = m_vehicleRef.ConfigVehicle.GetVehicleClassIconName();
		m_vehicleClassIcon.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + vehicleClassIconName);

		// Seeding the previous health keeps the first Update from starting a hit flash.
		m_prevHealth = m_vehicleRef.NormalizedHealthAnimated;
		m_healthHitTime = float.MinValue;

		// Forced so the highlight and icon are set even though m_isSelected already starts false.
		OnVehicleSelected(false, true);
    }

    public void UpdateVehicleImage() {
		if(m_vehicleRender != null && m_vehicleRef != null && m_vehicleRef.PrimaryWeapon != null) {
			// The model is built, rendered through one manual update, then destroyed.
			m_vehicleRender.Init(m_vehicleRef.StateVehicle.VehicleID, m_vehicleRef.PrimaryWeapon != null ? m_vehicleRef.PrimaryWeapon.ConfigWeapon : null);
			m_vehicleRender.ManualUpdate();
			m_vehicleRender.DestroyModel();
		}
    }

    public void OnVehicleSelected(bool selected, bool forced = false) {
		// Repeated calls with the same state do nothing unless forced.
		if(selected != m_isSelected || forced) {
			m_isSelected = selected;

			// Change the icon
			if(m_isSelected) {
				m_abilityIcon.sprite = m_selectedAbilityIcon;
				m_vehicleSelectedHighlight.gameObject.SetActive(true);
			} else {
				m_abilityIcon.sprite = m_unselectedAbilityIcon;
				m_vehicleSelectedHighlight.gameObject.SetActive(false);
			}
		}
    }

	void UpdateAbilityButton() {
        if (!Utilities.Paused) {
            // Hidden on every unpaused frame, so the cancel button can only stay visible while the
            // game is paused.
            m_cancelButton.SetActive(false);
        }

		bool available = false;
		if(m_abilityState == UIAbilityState.Ready) {
			// When Ready and off cooldown, the icon is grey unless combat energy covers the cost;
			// in that case it turns white and counts as available.
			if((m_vehicleRef.ConfigAbility.CooldownTime == 0f) || !IsAbilityActive) {
				m_abilityIcon.color = Color.grey;

				if(SingletonMono<CombatMain>.Instance.CombatEnergy >= m_vehicleRef.ConfigAbility.Cost) {
					m_abilityIcon.color = Color.white;
					available = true;
				}
				m_abilityIcon.sprite = m_selectedAbilityIcon;
			}
		} else if(m_abilityState == UIAbilityState.Used) {
			// After the last use the button is hidden and the state settles at None, so this
			// branch runs once.
			m_abilityState = UIAbilityState.None;
			m_abilityButton.gameObject.SetActive(false);
		}

		m_abilityAvailableHighlight.gameObject.SetActive(available);

        // Animate the Ability Button
        if (available && (!m_prevAbilityAvailHighlight)) {
            LeanTween.scale(m_abilityIcon.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.3f).setFrom(Vector3.one).setLoopPingPong(1).setEase(LeanTweenType.easeInBounce);
        }

        m_prevAbilityAvailHighlight = available;
    }

    public void OnVehicleClick() {
    }

    // Called when the Ability Button has been clicked
    protected void OnAbilityClick() {
		// Clicks are ignored while the controls overlay is shown, while paused, when the ability
		// isn't available, or within 0.5 s of the last accepted click.
		if(!SingletonMono<TweakableUI>.Instance.ShowControls && !Utilities.Paused && IsAbilityAvailable() && Time.time - m_lastClickTime > 0.5f) {
			TutorialEvents.NotifyTutorialCompleted("ct.ability.bat_tutorial.ability_fight");
			SingletonMono<CameraManager>.Instance.MoveToView(m_vehicleRef.transform.position, 0.7f);
			SingletonMono<CombatUIController>.Instance.ClickSound();
			m_vehicleRef.AbilityClicked();
			OnVehicleSelected(m_isSelected, true);
            // Outside pause, the next UpdateAbilityButton hides this again.
            m_cancelButton.SetActive(true);
			m_lastClickTime = Time.time;
		} else if(SingletonMono<CombatMain>.Instance.CombatEnergy < m_vehicleRef.ConfigAbility.Cost) {
			SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
		}
    }

    public bool IsAbilityAvailable() {
        // Without a vehicle, an ability config or a CombatMain instance, the ability is never
        // available.
        if((m_vehicleRef == null) || (m_vehicleRef.ConfigAbility == null) || !SingletonMono<CombatMain>.Created) {
            return false;
        }

		return (m_vehicleRef.UnState == CombatUnit.UnitState.Alive && 
			m_abilityState == UIAbilityState.Ready &&
			SingletonMono<CombatMain>.Instance.CombatEnergy >= m_vehicleRef.ConfigAbility.Cost &&
			((m_vehicleRef.ConfigAbility.CooldownTime == 0f) || !IsAbilityActive)
		);
    }

	public void CancelClicked() {
		SingletonMono<CombatUIController>.Instance.ClickSound();
        m_cancelButton.SetActive(false);
		// Also leaves targeting mode on CombatInput's targeting vehicle.
		SingletonMono<CombatInput>.Instance.TargetingVehicle.MapTargetModeCancel();
	}

	/*
	 * UICombatEvents Callback Functions
	 */
	protected void OnAbilityActivated(CombatVehicle vehicle, float abilityEndTime) {
        if(vehicle == m_vehicleRef) {
            m_timeToAbilityOver = abilityEndTime;
			m_numAbilitiesAvail--;
			// Each activation uses one charge. With TotalAvailable 2, the first use leaves 1 and
			// stays Ready; the second leaves 0 and becomes Used.
			if(m_numAbilitiesAvail < 1.0f) {
				m_abilityState = UIAbilityState.Used;
			} else {
				m_abilityState = UIAbilityState.Ready;
			}
        }
        // Update the UI
        OnVehicleSelected(m_isSelected, true);
	}

    #endregion
}
