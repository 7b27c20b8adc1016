/*
 * Drives one workshop card for a single vehicle line, named by the base ID given to Init, in four
 * views: an overview of the vehicle with its ability and weapon, plus detail views for the
 * vehicle, the ability or the weapon. Refresh is the central step. It asks ConfigItem.GetItemState
 * about the shown item, fills texts and item renders, rebuilds the m_layers set of layer names,
 * and then passes the panel to UIShowHideChildren.ShowHideChildren. The click handlers either
 * change m_view or start a crafting recipe, and then call Refresh again. LateUpdate keeps stat
 * texts and bars, the crafting countdown and the item renders current between refreshes, and
 * throttles the main render by sibling index and frame count. Init must run first, because every
 * later step reads the base ID it stores.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Meets UIShowHideChildrenLayerIfc through the Layers property and the explicit gameObject
/// property at the end. The inherited ScrollRectPanel supplies Visible, which UpdateRenderImages
/// reads.
/// </summary>
public class UIWorkshopPanel : ScrollRectPanel, UIShowHideChildrenLayerIfc
{
    /// <summary>
    /// Full scale for the armor, penetration and accuracy bars: a stat of 40 fills a bar to 0.4.
    /// The same value turns a SelfRepair Effect fraction into a percentage, so an Effect of 0.25
    /// shows as +25%.
    /// </summary>
    private const float MaxVehicleWeaponStatValue = 100f;

    #region Prefabs
    [Header("Prefabs")]
    [SerializeField]
    private UIResourceItem m_prefabResourceItem;
    #endregion

    #region Text
    [Header("Text")]
    [SerializeField]
    private Text m_nameText;
    [SerializeField]
    private Text m_levelText;
    [SerializeField]
    private Text m_upgradeTime;
    [SerializeField]
    private Text m_getNowCost;
    /// <summary>
    /// Refresh writes the same premium cost here as into m_getNowCost. LateUpdate keeps only
    /// m_getNowCost current after that.
    /// </summary>
    [SerializeField]
    private Text m_getNowCost2;
    [SerializeField]
    private Text m_lockText;
    [SerializeField]
    private Text m_itemLockText;
    [SerializeField]
    private Text m_descText;
    #endregion

    #region Lists
    [Header("Lists")]
    [SerializeField]
    private GameObject m_resourceGroup;
    [SerializeField]
    private GameObject m_energyCosts;
    #endregion

    #region Items
    [Header("Items")]
    [SerializeField]
    private UIItemRender m_itemRenderMain;
    [SerializeField]
    private Text m_itemAbilityText;
    [SerializeField]
    private Text m_itemAbilityLevelText;
    [SerializeField]
    private Image m_itemAbilityImage;
    [SerializeField]
    private Image m_buttonImageAbi;
    [SerializeField]
    private Image m_buttonAbi;
    [SerializeField]
    private Text m_itemWeaponText;
    [SerializeField]
    private Text m_itemWeaponLevelText;
    [SerializeField]
    private UIItemRender m_itemRenderWpn;
    [SerializeField]
    private Image m_buttonWpn;
    [SerializeField]
    private Image m_classImage;
    #endregion

    #region Stats
    [Header("Stats")]
    [SerializeField]
    private UIUnitStatBar m_armorBar;
    [SerializeField]
    private UIUnitStatBar m_speedBar;
    [SerializeField]
    private Text m_healthText;
    [SerializeField]
    private Text m_damageText;
    [SerializeField]
    private UIUnitStatBar m_armorPenBar;
    [SerializeField]
    private UIUnitStatBar m_rangeBar;
    [SerializeField]
    private UIUnitStatBar m_accuracyBar;
    [SerializeField]
    private Text m_weaponDescription;
    [SerializeField]
    private Text m_abilityStatDamage;
    [SerializeField]
    private Text m_abilityStatEffectTitle;
    [SerializeField]
    private Text m_abilityStatEffectAmount;
    [SerializeField]
    private Text m_abilityDescription;
    #endregion

    #region Health
    [Header("Health")]
    [SerializeField]
    private GameObject m_healthbar;
    /// <summary>
    /// Awake expects exactly three entries, because SetHealth indexes 0 to 2.
    /// </summary>
    [SerializeField]
    private Image[] m_healthImages;
    #endregion

    #region Upgrade
    [Header("Upgrade")]
    [SerializeField]
    private Text m_upgradeLevelText;
    [SerializeField]
    private Text m_upgradeImprovement;
    [SerializeField]
    private Text m_upgradeInfo;
    [SerializeField]
    private Text m_lockedAbiText;
    [SerializeField]
    private Text m_lockedWpnText;
    #endregion

    [SerializeField]
    private Text m_timeText;

    #region View
    /// <summary>
    /// Refresh rebuilds this from empty on each call. UpdateAbilityStats and CheckCanBuild add to
    /// it while that call is running.
    /// </summary>
    private HashSet<string> m_layers = new HashSet<string>();

    /// <summary>
    /// Returns the live set and not a copy, so any later Refresh changes what the caller holds.
    /// </summary>
    public HashSet<string> Layers
    {
        get { return m_layers; }
    }

    /// <summary>
    /// Selects which branch of the switch in Refresh fills the panel. The click handlers set it,
    /// and Init resets it to Overview.
    /// </summary>
    private enum ViewEnum
    {
        Overview,
        Vehicle,
        Ability,
        Weapon
    }

    /// <summary>
    /// Layer names that Refresh and its helpers put into m_layers. The string values, not the field
    /// names, are what goes into the set.
    /// </summary>
    static readonly string VehicleView = "vehicleView"; 
    static readonly string AbilityView = "abilityView";   
    static readonly string WeaponView = "weaponView";         
    static readonly string ClassImage = "classImage";     
    static readonly string Overview = "overview";          
    static readonly string SpeedBar = "speedBar";
    static readonly string VehicleButton = "vehicleButton";     
    static readonly string AbilityButton = "abilityButton";        
    static readonly string WeaponButton = "weaponButton";
    static readonly string ButtonsGetNow = "buttonsGetNow";
    static readonly string ButtonsCanBuild = "canBuild";   
    static readonly string ButtonsBuildMissingRes = "buildMissingRes";
    static readonly string ButtonsUpgradeMissingRes = "upgradeMissingRes";        
    static readonly string ButtonsCanUpgrade = "canUpgrade";
    static readonly string ButtonsCanNotUpgrade = "canNotUpgrade";           
    static readonly string Confirm = "confirm";                 
    static readonly string Locked = "locked";
    static readonly string LockedVehicleButton = "lockedVehicleButton";
    static readonly string OverviewDesc = "overviewDesc";      
    static readonly string UpgradeInfo = "upgradeInfo";
    static readonly string VehicleUpgrade = "vehicleUpgrade";
    static readonly string WeaponUpgrade = "weaponUpgrade";
    static readonly string AbilityStatDamage = "abilityStatDamage";
    static readonly string AbilityStatEffect = "abilityStatEffect";

    /// <summary>
    /// Notification layers that only CheckCanBuild adds, and only from the overview. There is one
    /// for each mix of vehicle, ability or weapon with can or can't, build or upgrade.
    /// </summary>
    static readonly string NotifyVehicleCanBuild = "notifyVehicleCanBuild";
    static readonly string NotifyVehicleCanUpgrade = "notifyVehicleCanUpgrade";
    static readonly string NotifyVehicleCantBuild = "notifyVehicleCantBuild";
    static readonly string NotifyVehicleCantUpgrade = "notifyVehicleCantUpgrade";

    static readonly string NotifyAbiCanBuild = "notifyAbiCanBuild";
    static readonly string NotifyAbiCanUpgrade = "notifyAbiCanUpgrade";
    static readonly string NotifyAbiCantBuild = "notifyAbiCantBuild";
    static readonly string NotifyAbiCantUpgrade = "notifyAbiCantUpgrade";
    
    static readonly string NotifyWpnCanBuild = "notifyWpnCanBuild";
    static readonly string NotifyWpnCanUpgrade = "notifyWpnCanUpgrade";
    static readonly string NotifyWpnCantBuild = "notifyWpnCantBuild";
    static readonly string NotifyWpnCantUpgrade = "notifyWpnCantUpgrade";

    /// <summary>
    /// SetItemLock adds these when the overview's ability or weapon is locked and not owned.
    /// </summary>
    static readonly string LockAbi = "lockAbi";
    static readonly string LockWpn = "lockWpn";
    #endregion

    #region Handler Layout
    /// <summary>
    /// Static, so every panel shares it. MissingResClicked stores the recipe whose resources are
    /// lacking, and Init sets it back to null after its Refresh.
    /// </summary>
    public static string RecipeIDMissingRes { get; private set; }
    #endregion

    /// <summary>
    /// Opaque mid grey, used for weapon and ability buttons whose item is not owned.
    /// </summary>
    private Color DisabledButtonColor = new Color(0.5f, 0.5f, 0.5f, 1);

    #region Fields
    /// <summary>
    /// The current view. Refresh reads it and the click handlers change it.
    /// </summary>
    private ViewEnum m_view;
    /// <summary>
    /// The base ID stored by Init. Each GetItemState query on the vehicle starts from it.
    /// </summary>
    private string m_vehicleBaseID;
    /// <summary>
    /// After Refresh this holds the owned vehicle's ID when there is one, or otherwise the fallback
    /// ID that GetItemState returned.
    /// </summary>
    private string m_vehicleID;
    /// <summary>
    /// Equipped weapon of the owned vehicle. It is written only when StateGarage has the vehicle.
    /// </summary>
    private string m_weaponID;
    /// <summary>
    /// ID of the item the current view shows: the vehicle in the overview and vehicle views, the
    /// ability or the weapon otherwise. The per-frame stat updates decide what to draw by testing
    /// this ID.
    /// </summary>
    private string m_currentID;
    /// <summary>
    /// Recipe behind the build or upgrade button. ConfirmClicked starts it and the resource list
    /// shows its inputs.
    /// </summary>
    private string m_recipeID;
    /// <summary>
    /// Non-null means the get-now button is shown, and the countdown is read from StateCrafting on
    /// every frame.
    /// </summary>
    private string m_recipeUID;
    /// <summary>
    /// True when GetItemState returned an owned vehicle ID. It gates the health bar, CheckUpgrades
    /// and the ability and weapon notifications.
    /// </summary>
    private bool m_haveVehicle;
    /// <summary>
    /// Set by Refresh so that LateUpdate applies UpdateShader once more on the following frame,
    /// then clears it.
    /// </summary>
    private bool m_refreshOnUpdate;
    /// <summary>
    /// These two flags ask UpdateRenderImages for one redraw as soon as the panel is visible. They
    /// are cleared when that redraw is taken.
    /// </summary>
    private bool m_weaponRenderPending;
    private bool m_vehicleRenderPending;
    #endregion FIELDS

    #region RuntimeMethods
    /// <summary>
    /// Only checks that every serialized reference is assigned in the inspector. The rest of the
    /// class dereferences these references without null checks.
    /// </summary>
    protected void Awake()
    {
        DebugUtils.Assert(m_prefabResourceItem != null, "m_prefabResourceItem");
        DebugUtils.Assert(m_nameText != null, "m_nameText");
        DebugUtils.Assert(m_levelText != null, "m_levelText");
        DebugUtils.Assert(m_upgradeTime != null, "m_upgradeTime");
        DebugUtils.Assert(m_getNowCost != null, "m_getNowCost");
		DebugUtils.Assert(m_getNowCost2 != null,"m_getNowCost2");
		DebugUtils.Assert (m_lockText != null, "m_lockText");
        DebugUtils.Assert(m_itemLockText != null, "m_itemLockText");
        DebugUtils.Assert(m_descText != null, "m_descText");
        DebugUtils.Assert(m_resourceGroup != null, "m_resourceGroup");
        DebugUtils.Assert(m_energyCosts != null, "m_energyCosts");
        DebugUtils.Assert(m_buttonImageAbi != null, "m_buttonImageAbi");
        DebugUtils.Assert(m_buttonAbi != null, "m_buttonAbi");
        DebugUtils.Assert(m_itemRenderMain != null, "m_itemRenderMain");
        DebugUtils.Assert(m_itemAbilityImage != null, "m_itemAbilityImage");
        DebugUtils.Assert(m_itemRenderWpn != null, "m_itemRenderWpn");
        DebugUtils.Assert(m_buttonWpn != null, "m_buttonWpn");
        DebugUtils.Assert(m_classImage != null, "m_classImage");
        DebugUtils.Assert(m_itemAbilityText != null, "m_itemAbilityText");
        DebugUtils.Assert(m_itemAbilityLevelText != null, "m_itemAbilityLevelText");
        DebugUtils.Assert(m_itemWeaponText != null, "m_itemWeaponText");
        DebugUtils.Assert(m_itemWeaponLevelText != null, "m_itemWeaponLevelText");
        DebugUtils.Assert(m_armorBar != null, "m_armorBar");
        DebugUtils.Assert(m_speedBar != null, "m_speedBar");
        DebugUtils.Assert(m_healthText != null, "m_healthText");
        DebugUtils.Assert(m_damageText != null, "m_damageText");
        DebugUtils.Assert(m_armorPenBar != null, "m_armorPenBar");
        DebugUtils.Assert(m_rangeBar != null, "m_rangeBar");
        DebugUtils.Assert(m_accuracyBar != null, "m_accuracyBar");
        DebugUtils.Assert(m_weaponDescription != null, "m_weaponDescription");
        DebugUtils.Assert(m_abilityStatDamage != null, "m_abilityStatDamage");
        DebugUtils.Assert(m_abilityStatEffectTitle != null, "m_abilityStatEffectTitle");
        DebugUtils.Assert(m_abilityStatEffectAmount != null, "m_abilityStatEffectAmount");
        DebugUtils.Assert(m_abilityDescription != null, "m_abilityDescription");
        DebugUtils.Assert(m_healthbar != null, "m_healthbar");
        // SetHealth always loops over three images, so the array length is fixed at three.
        DebugUtils.Assert(m_healthImages.Length == 3, "m_healthImages != 3");
        for (int i = 0; i < 3; i++)
        {
            DebugUtils.Assert(m_healthImages[i] != null, "m_healthImages");
        }
        DebugUtils.Assert(m_upgradeLevelText != null, "m_upgradeLevelText");
        DebugUtils.Assert(m_upgradeImprovement != null, "m_upgradeImprovement");
        DebugUtils.Assert(m_upgradeInfo != null, "m_upgradeInfo");
        DebugUtils.Assert(m_lockedAbiText != null, "m_lockedAbiText");
        DebugUtils.Assert(m_lockedWpnText != null, "m_lockedWpnText");
		DebugUtils.Assert(m_timeText != null, "m_timeText");
    }
    #endregion RUNTIME INTERFACE

    #region Interface
    /// <summary>
    /// Clears all derived IDs so that nothing from an earlier vehicle survives. The view is then
    /// reset and the card filled for the new base ID.
    /// </summary>
    public void Init(string baseID)
    {
        m_vehicleBaseID = baseID;
        m_vehicleID = null;
        m_weaponID = null;
        m_currentID = null;
        m_recipeID = null;
        m_recipeUID = null;

        // Without the GameApplication singleton the IDs stay cleared and no Refresh happens.
        // m_view and RecipeIDMissingRes are then left as they were.
        if (!SingletonMonoPersistent<GameApplication>.Created)
        {
            return;
        }

        m_view = ViewEnum.Overview;
        Refresh();

        // This runs after Refresh, so the shared missing-resources recipe is null once every panel
        // has been initialised.
        RecipeIDMissingRes = null;
    }

    /// <summary>
    /// Rebuilds the whole card from the current game state. The steps are: resolve the vehicle,
    /// fill the view-specific content, choose one button group from the item state, rebuild the
    /// resource rows, set the get-now text, add the ability stat layers, and apply the layer set.
    /// Every click handler calls it after changing state.
    /// </summary>
    public void Refresh()
    {
        // Stays true when the vehicle is owned. When it is not owned, it takes the vehicle's
        // Locked flag. The ability and weapon lock layers are only considered when it ends up
        // false, which means the vehicle is neither owned nor locked.
        bool useShader = true;

        // Every layer name for this refresh is added after this point, so a layer from an earlier
        // view cannot linger.
        m_layers.Clear();

        // Both are hidden first. The view branches re-enable whichever one they use, through the
        // show/hide layers or the render's Init.
        m_itemAbilityImage.gameObject.SetActive(false);
        m_itemRenderMain.gameObject.SetActive(false);

        // Check for existing vehicle
        m_haveVehicle = true;
        string b;
        // The out values come in this order: owned ID, fallback ID, recipe ID, recipe UID. The
        // code below relies on that order.
        ConfigItem.ItemState st = ConfigItem.GetItemState(m_vehicleBaseID, out m_vehicleID, out b, out m_recipeID, out m_recipeUID);
        // No owned vehicle: the card falls back to the ID in b, so the config lookups below still
        // find a vehicle to display.
        if (m_vehicleID == null)
        {
            m_haveVehicle = false;
            useShader = (st & ConfigItem.ItemState.Locked) != 0;
            m_vehicleID = b;
        }

        // Set Vehicle Weapon
        StateVehicle sv = StateGarage.Inst.FindByID(m_vehicleID);
        ConfigVehicle cfv = ConfigData.Inst.GetVehicle(m_vehicleID);
        ConfigItem cfi = ConfigData.Inst.GetItem(m_vehicleID);
        if (sv != null)
        {
            m_weaponID = sv.GetEquipedWeapon();
        }

        ConfigItem.ItemState state= ConfigItem.ItemState.None;

        ConfigWeapon cfw = null;

        m_itemRenderMain.ImageColor = Color.white;

		// Headquarters units get no health bar, no speed bar and no ability button.
		bool headQuart = cfv.Class == VehicleClass.Hq;

        // The health bar needs the garage entry for TrueHealth, so it shows only for an owned
        // vehicle.
        if (m_haveVehicle && !headQuart) {
            m_healthbar.SetActiveIfNotActive(true);

            SetHealth (sv.TrueHealth);
        } else {
			m_healthbar.SetActiveIfNotActive(false);
		}

        switch (m_view)
        {
            case ViewEnum.Overview:
                {                    
                    m_layers.Add(VehicleView);
                    m_layers.Add(Overview);
                    m_layers.Add(ClassImage);

					// The vehicle's base weapon in slot 0. It is the fallback when no weapon is
					// equipped.
					ConfigWeapon tmpW = ConfigData.Inst.GetWeapon(cfv.GetBaseWeapon(0).ID);

                    m_nameText.text = LS.Format(cfi.Text);
                    m_levelText.text = ConfigItem.ParseLevel((m_vehicleID != null) ? m_vehicleID : b).ToString();
                    m_descText.text = LS.Format(cfi.Description);

                    if (!string.IsNullOrEmpty(m_weaponID)) {
                        cfw = ConfigData.Inst.GetWeapon(m_weaponID);
                    }

                    // Builds the sprite path by joining the icon folder and the vehicle's class
                    // icon name.
                    m_classImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + cfv.GetVehicleClassIconName());

					// Prefers the equipped weapon and falls back to the base weapon.
					m_itemRenderMain.Init(m_vehicleID, cfw != null ? cfw : tmpW);

                    // Asks LateUpdate to force one main redraw the next time the panel is visible,
                    // bypassing the frame-slot throttle.
                    m_vehicleRenderPending = true;

                    bool haveAbility = false;
                    bool haveWeapon = false;

                    m_layers.Add(VehicleButton);

                    // Inside this block both inner checks exclude headquarters. A headquarters
                    // unit passes the outer test and then adds nothing here.
                    if (cfv.UnitType == UnitType.Vehicle || headQuart) {

						if (!headQuart) {
							m_layers.Add(SpeedBar);
						}

						if (!headQuart) {
							ConfigItem cfia = ConfigData.Inst.GetItem(cfv.GetBaseAbility(0).ID);
							m_buttonImageAbi.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + cfia.InventoryIcon);

							m_itemAbilityText.text = LS.Format(cfia.Text);
		
							// Gives the owned ability ID if there is one, and otherwise the
							// fallback ID. Null means neither exists, and the ability button stays
							// off.
							string itemCurrentID = GetItemCurrentID(cfia);

							// For example, level 3 gives the localized "tr.lvl" text in upper
							// case, then a space, then 3.
							if (itemCurrentID != null) {

		                        m_itemAbilityLevelText.text = LS.Format("tr.lvl").ToUpper() + " " + ConfigItem.ParseLevel(itemCurrentID).ToString();

		                        // Only when the vehicle is neither owned nor locked. SetItemLock
		                        // then adds the lock layer and minimum level if the ability itself
		                        // is locked and not owned.
		                        if (!useShader) {
		                            SetItemLock(cfia, LockAbi, ref m_lockedAbiText);
		                        }

								haveAbility = !headQuart;
		                    }
						}
                    }

					// The weapon button always describes the base weapon in slot 0, whatever
					// weapon is equipped.
					ConfigItem cfiw = ConfigData.Inst.GetItem(cfv.GetBaseWeapon(0).ID);

					m_itemWeaponText.text = LS.Format(cfiw.Text);
			
					// Same rule as the ability: a null result leaves the weapon button and its
					// render unset.
					string itemCurrentIDW = GetItemCurrentID(cfiw);

					if (itemCurrentIDW != null) {
						m_itemWeaponLevelText.text = LS.Format("tr.lvl").ToUpper() + " " + ConfigItem.ParseLevel(itemCurrentIDW).ToString();

                        if (!useShader) {
                            SetItemLock(cfiw, LockWpn, ref m_lockedWpnText);
                        }

                        // The button render gets no vehicle ID, so only the base weapon is drawn.
                        m_itemRenderWpn.Init(null, tmpW);
                        m_weaponRenderPending = true;

						haveWeapon = true;
                    }

                    if (haveAbility) {
                        m_layers.Add(AbilityButton);
                    }

                    if (haveWeapon) {
                        m_layers.Add(WeaponButton);
                    }
                    
					// Cleared here. It is filled again further down only when a recipe UID is
					// present.
					m_upgradeTime.text = string.Empty;

                    // This query sets state to the vehicle's flags, which the button chain after
                    // the switch reads. It also refreshes b to the vehicle's fallback ID for the
                    // Locked branch.
                    state = ConfigItem.GetItemState(m_vehicleBaseID, out m_currentID, out b, out m_recipeID, out m_recipeUID);
                    m_currentID = (m_currentID != null) ? m_currentID : b;
                    // CheckUpgrades may replace m_recipeID and m_recipeUID with the ability's or
                    // the weapon's recipe that has a UID. The get-now text and the resource list
                    // below then follow that recipe, while state still describes the vehicle.
                    CheckUpgrades(haveAbility, haveWeapon);
                    CheckCanBuild(haveAbility, haveWeapon);
                }
                break;
            // Detail view for building or upgrading the vehicle itself. The Confirm layer provides
            // the confirm button.
            case ViewEnum.Vehicle:
                {
                    if (cfv.UnitType == UnitType.Vehicle) {
						m_layers.Add(SpeedBar);
					}
					m_layers.Add(VehicleView);
                    m_layers.Add(Confirm);

					ConfigWeapon tmpW = ConfigData.Inst.GetWeapon(cfv.GetBaseWeapon(0).ID);

                    if (!string.IsNullOrEmpty(m_weaponID)) {
                        cfw = ConfigData.Inst.GetWeapon(m_weaponID);
                    }

                    m_classImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + cfv.GetVehicleClassIconName());

					m_itemRenderMain.Init(m_vehicleID, cfw != null ? cfw : tmpW); 
                    	
                    // Re-queried here so that m_recipeID and m_recipeUID describe the vehicle's
                    // own recipe in this view.
                    state = ConfigItem.GetItemState(m_vehicleBaseID, out m_currentID, out b, out m_recipeID, out m_recipeUID);

                    m_currentID = (m_currentID != null) ? m_currentID : b;

                    m_nameText.text = LS.Format(cfi.Text);

                    // Next level for the upgrade text is this value plus one. A level 2 vehicle
                    // reads as an upgrade to level 3.
                    int level = ConfigItem.ParseLevel(m_currentID);
                    m_levelText.text = level.ToString();
                    m_descText.text = LS.Format(cfi.Description);

                    // Without a recipe there is nothing to build or upgrade, so the time and
                    // upgrade texts keep their earlier values.
                    if (!string.IsNullOrEmpty(m_recipeID))
                    {
                        ConfigRecipe recipeil = ConfigData.Inst.GetRecipe(m_recipeID);
						m_timeText.text = Utilities.TimeToLocalizedString(recipeil.Duration, true);
                        // Have means this is an upgrade of an owned vehicle. The comparison is
                        // with the vehicle the recipe produces.
                        if ((state & ConfigItem.ItemState.Have) != 0)
                        {
                            ConfigVehicle newVeh = ConfigData.Inst.GetVehicle(recipeil.GetVehicleOutput().m_resourceID);
                            // Shows the health gained. For example, health 3 now and 4 in the
                            // output vehicle gives "+1".
                            m_upgradeImprovement.text = "+" + (newVeh.Health - cfv.Health).ToString();
                            m_upgradeLevelText.text = LS.Format("tr.ui.workshop.upgrade_0", level + 1);
                            // Slightly transparent render marks the vehicle as under upgrade
                            // preview.
                            m_itemRenderMain.ImageColor = new Color(1, 1, 1, 0.8f);
                            m_upgradeInfo.text = LS.Get("tr.ui.workshop.upgrade_vehicle_info");

                            m_layers.Add(UpgradeInfo);
                            m_layers.Add(VehicleUpgrade);
                        }
                    }
                }
                break;
            // Ability detail view. There is no main render; the ability icon image is used
            // instead.
            case ViewEnum.Ability:
                {
                    m_layers.Add(AbilityView);
                    m_layers.Add(Confirm);

                    m_classImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + UIPaths.IconVehicleClassGeneric);

                    ConfigItem cfiBase = ConfigData.Inst.GetItem(cfv.GetBaseAbility(0).ID);
                    m_itemAbilityImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + cfiBase.InventoryIcon);
                    m_itemAbilityImage.color = Color.white;

                    // State is queried on the ability's base ID, so Have, Locked and the recipe
                    // fields refer to the ability and not to the vehicle.
                    state = ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfiBase.ID), out m_currentID, out b, out m_recipeID, out m_recipeUID);

                    m_currentID = (m_currentID != null) ? m_currentID : b;

                    m_nameText.text = LS.Format(cfiBase.Text);

                    int level = ConfigItem.ParseLevel(m_currentID);
                    m_levelText.text = level.ToString();
                    m_descText.text = LS.Format(cfiBase.Description);
                    // Writes the same localized description to the ability-specific text as well
                    // as to the general text.
                    m_abilityDescription.text = LS.Format(cfiBase.Description);

                    if (!string.IsNullOrEmpty(m_recipeID))
                    {
                        ConfigRecipe recipeil = ConfigData.Inst.GetRecipe(m_recipeID);

						m_timeText.text = Utilities.TimeToLocalizedString(recipeil.Duration, true);
						
						// Only an owned ability has an old level to compare. SetAbilityImprovement
						// picks the text and the number by ability type.
						if ((state & ConfigItem.ItemState.Have) != 0)
                        {
                            // The old ability is the owned ID and the new one is the recipe's
                            // ability output.
                            ConfigAbility oldAbility = ConfigData.Inst.GetAbility(m_currentID);
                            ConfigAbility newAbility = ConfigData.Inst.GetAbility(recipeil.GetAbilityOutput().m_resourceID);

                            m_upgradeLevelText.text = LS.Format("tr.ui.workshop.upgrade_0", level + 1);
                            m_itemAbilityImage.color = new Color(1, 1, 1, 0.8f);
							SetAbilityImprovement(oldAbility, newAbility, ref m_upgradeImprovement, ref m_upgradeInfo);

                            m_layers.Add(UpgradeInfo);
                        }
                    }
                }
                break;
            // Weapon detail view. The main render shows the base weapon without a vehicle.
            case ViewEnum.Weapon:
                {
                    m_layers.Add(WeaponView);
                    m_layers.Add(Confirm);

                    m_classImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + UIPaths.IconVehicleClassGeneric);
                    ConfigItem cfiBase = ConfigData.Inst.GetItem(cfv.GetBaseWeapon(0).ID);
                    m_itemRenderMain.Init(null, ConfigData.Inst.GetWeapon(cfiBase.ID));

                    // As in the ability view, state now describes the weapon's base ID.
                    state = ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfiBase.ID), out m_currentID, out b, out m_recipeID, out m_recipeUID);

                    m_currentID = (m_currentID != null) ? m_currentID : b;

                    m_nameText.text = LS.Format(cfiBase.Text);

                    int level = ConfigItem.ParseLevel(m_currentID);
                    m_levelText.text = level.ToString();
                    m_descText.text = LS.Format(cfiBase.Description);
                    m_weaponDescription.text = LS.Format(cfiBase.Description);

                    if (!string.IsNullOrEmpty(m_recipeID))
                    {
                        ConfigRecipe recipeil = ConfigData.Inst.GetRecipe(m_recipeID);

                        m_timeText.text = Utilities.TimeToLocalizedString(recipeil.Duration, true);
						
						if ((state & ConfigItem.ItemState.Have) != 0)
                        {
                            ConfigWeapon oldWeapon = ConfigData.Inst.GetWeapon(m_currentID);
                            ConfigWeapon newWeapon = ConfigData.Inst.GetWeapon(recipeil.GetWeaponOutput().m_resourceID);
                            // Shows the gain in HitForce. For example, 12 now and 15 in the output
                            // weapon gives "+3".
                            m_upgradeImprovement.text = "+" + (newWeapon.HitForce - oldWeapon.HitForce).ToString();
                            m_upgradeLevelText.text = LS.Format("tr.ui.workshop.upgrade_0", level + 1);
                            m_itemRenderMain.ImageColor = new Color(1, 1, 1, 0.8f);
                            m_upgradeInfo.text = LS.Get("tr.ui.workshop.upgrade_weapon_info");

                            m_layers.Add(UpgradeInfo);

                            m_layers.Add(WeaponUpgrade);
                        }
                    }
                }
                break;
            default:
                {
                    DebugUtils.Assert(false, "shouldn't happen in workshop panel");
                }
                break;
        }

        // The checks form a priority chain, and only one branch runs. Locked goes before CanBuild,
        // then BuildMissingRes, then CanUpgrade.
        if ((state & ConfigItem.ItemState.Locked) != 0)
        {
            // b is the fallback ID from the last state query of the current view, so the minimum
            // level shown is that of the displayed item.
            ConfigItem cfi2 = ConfigData.Inst.GetItem(b);
            m_lockText.text = cfi2.MinimumLevel.ToString();
            m_itemLockText.text = cfi2.MinimumLevel.ToString();

            m_layers.Add(Locked);

            // The locked-vehicle button appears only in the overview, and only for a vehicle that
            // is not yet owned.
            if ((state & ConfigItem.ItemState.Have) == 0 && m_view == ViewEnum.Overview)
            {
                m_layers.Add(LockedVehicleButton);
            }

            // A locked item with a recipe UID still shows the cannot-upgrade buttons.
            if (m_recipeUID != null)
            {
                m_layers.Add(ButtonsCanNotUpgrade);
            }
        }
        else if ((state & ConfigItem.ItemState.CanBuild) != 0)
        {
            // In the ability and weapon views the build button appears only once the vehicle
            // itself is owned.
            if (m_view == ViewEnum.Overview || m_view == ViewEnum.Vehicle || m_haveVehicle)
            {
                m_layers.Add(ButtonsCanBuild);
            }
        }
        else if ((state & ConfigItem.ItemState.BuildMissingRes) != 0)
        {
            m_layers.Add(ButtonsBuildMissingRes);
        }
        else if ((state & ConfigItem.ItemState.CanUpgrade) != 0)
        {
            m_layers.Add(ButtonsCanUpgrade);
        }
        else
        {
            // Every remaining state falls here, including one with no flags set.
            m_layers.Add(ButtonsUpgradeMissingRes);
        }

        // EFFING DESTROY IMMEDIATE
        for (int i = m_resourceGroup.transform.childCount; i > 0; --i)
        {
            // Runs backwards, so removing a child does not shift the index of the ones still to
            // visit. DestroyImmediate removes each child at once, before the new rows are added in
            // the same call.
            DestroyImmediate(m_resourceGroup.transform.GetChild(i - 1).gameObject);
        }

        // Resource rows appear only for these four states. A locked item or a state with none of
        // these flags gets an empty group.
        if ((state & (ConfigItem.ItemState.BuildMissingRes | ConfigItem.ItemState.CanBuild | ConfigItem.ItemState.UpgradeMissingRes | ConfigItem.ItemState.CanUpgrade)) != 0)
        {
            // Uses m_recipeID, which in the overview may have been replaced by CheckUpgrades.
            ConfigRecipe r = ConfigData.Inst.GetRecipe(m_recipeID);
            ConfigRecipeItem[] items = r.GetInput();
            // A recipe with no input array produces no rows.
            if (items != null)
            {
                foreach (ConfigRecipeItem i in items)
                {
                    ConfigItem cfi2 = ConfigData.Inst.GetItem(i.m_resourceID);
                    int amount = StateInventory.Inst.GetAmount(cfi2.ID);
                    // Each row gets the item config, the amount the player holds and the amount
                    // the recipe needs.
                    UIResourceItem uir = Instantiate<UIResourceItem>(m_prefabResourceItem);
                    uir.Init(cfi2, amount, i.m_amount);
                    // Passing false keeps the prefab's local layout under the group instead of its
                    // world position.
                    uir.gameObject.GetComponent<RectTransform>().SetParent(m_resourceGroup.transform, false);
                }
            }
        }

        // Use premium button and time text
        if (m_recipeUID != null)
        {
            m_layers.Add(ButtonsGetNow);
            // Looked up by recipe ID. TrueFinishedIn is the remaining time, and it also sets the
            // premium price.
            StateRecipe rst2 = StateCrafting.Inst.FindRecipe(m_recipeID);
			m_upgradeTime.text = Utilities.TimeToString(rst2.TrueFinishedIn);
            // Both cost labels get the same price here.
            m_getNowCost.text = StateData.SecondsToPremium(rst2.TrueFinishedIn).ToString();
			m_getNowCost2.text = StateData.SecondsToPremium(rst2.TrueFinishedIn).ToString();
        }
        else if (m_view == ViewEnum.Overview)
        {
            // The overview description shows only when no recipe is running for the card.
            m_layers.Add(OverviewDesc);
        }

        // Applied now and again on the next LateUpdate through m_refreshOnUpdate.
        UpdateShader();
        m_refreshOnUpdate = true;
        // Passing true lets it add the ability stat layers. It must run before the layer set is
        // applied below.
        UpdateAbilityStats(true);

        // The last step, after every layer name for this refresh has been added.
        UIShowHideChildren.ShowHideChildren(this);
    }

    /// <summary>
    /// Adds the notification layers for the overview. Each check reads its own fresh item state
    /// into throwaway out values, so m_recipeID and m_recipeUID stay untouched.
    /// </summary>
    private void CheckCanBuild(bool checkAbility, bool checkWeapon)
    {
        if (string.IsNullOrEmpty(m_vehicleID) || string.IsNullOrEmpty(m_vehicleID))
        {
            return;
        }

        ConfigVehicle cfv = ConfigData.Inst.GetVehicle(m_vehicleID);

        string a, b, c, d;
        // Vehicle notifications are checked even when the vehicle is not owned.
        ConfigItem.ItemState stateV = ConfigItem.GetItemState(m_vehicleBaseID, out a, out b, out c, out d);
        if ((stateV & (ConfigItem.ItemState.CanBuild | ConfigItem.ItemState.CanUpgrade)) != 0 && (stateV & ConfigItem.ItemState.Locked) == 0)
        {
            // A locked vehicle gets none. CanBuild beats CanUpgrade when both flags are set.
            m_layers.Add(((stateV & ConfigItem.ItemState.CanBuild) != 0) ? NotifyVehicleCanBuild : NotifyVehicleCanUpgrade);
        }

        // Independent of the check above, so a state carrying both kinds of flag adds two
        // notifications.
        if ((stateV & (ConfigItem.ItemState.BuildMissingRes | ConfigItem.ItemState.UpgradeMissingRes)) != 0 && (stateV & ConfigItem.ItemState.Locked) == 0)
        {
            m_layers.Add(((stateV & ConfigItem.ItemState.BuildMissingRes) != 0) ? NotifyVehicleCantBuild : NotifyVehicleCantUpgrade);
        }

        // Ability and weapon notifications need an owned vehicle with a config.
        if (cfv == null || !m_haveVehicle)
        {
            return;
        }

        // Same pattern for the ability in base slot 0. For example, CanUpgrade without Locked adds
        // NotifyAbiCanUpgrade.
        if (checkAbility)
        {
            ConfigItem cfab = ConfigData.Inst.GetItem(cfv.GetBaseAbility(0).ID);
            ConfigItem.ItemState stateab = ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfab.ID), out a, out b, out c, out d);

            if ((stateab & (ConfigItem.ItemState.CanBuild | ConfigItem.ItemState.CanUpgrade)) != 0 && (stateab & ConfigItem.ItemState.Locked) == 0)
            {
                m_layers.Add(((stateab & ConfigItem.ItemState.CanBuild) != 0) ? NotifyAbiCanBuild : NotifyAbiCanUpgrade);
            }

            if ((stateab & (ConfigItem.ItemState.BuildMissingRes | ConfigItem.ItemState.UpgradeMissingRes)) != 0 && (stateab & ConfigItem.ItemState.Locked) == 0)
            {
                m_layers.Add(((stateab & ConfigItem.ItemState.BuildMissingRes) != 0) ? NotifyAbiCantBuild : NotifyAbiCantUpgrade);
            }
        }

        // Same pattern for the weapon in base slot 0.
        if (checkWeapon)
        {
            ConfigItem cfwb = ConfigData.Inst.GetItem(cfv.GetBaseWeapon(0).ID);
            ConfigItem.ItemState statew = ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfwb.ID), out a, out b, out c, out d);

            if ((statew & (ConfigItem.ItemState.CanBuild | ConfigItem.ItemState.CanUpgrade)) != 0 && (statew & ConfigItem.ItemState.Locked) == 0)
            {
                m_layers.Add(((statew & ConfigItem.ItemState.CanBuild) != 0) ? NotifyWpnCanBuild : NotifyWpnCanUpgrade);
            }

            if ((statew & (ConfigItem.ItemState.BuildMissingRes | ConfigItem.ItemState.UpgradeMissingRes)) != 0 && (statew & ConfigItem.ItemState.Locked) == 0)
            {
                m_layers.Add(((statew & ConfigItem.ItemState.BuildMissingRes) != 0) ? NotifyWpnCantBuild : NotifyWpnCantUpgrade);
            }
        }
    }

    /// <summary>
    /// Chooses which recipe the overview's get-now button and resource list follow. The first one
    /// with a UID wins, in this order: vehicle, ability (vehicle units only), weapon. With none, it
    /// falls back to the vehicle's recipe. It returns without change when the vehicle is not owned.
    /// </summary>
    private void CheckUpgrades(bool checkAbility, bool checkWeapon)
    {
        if (!m_haveVehicle)
        {
            return;
        }

        ConfigVehicle cfv = ConfigData.Inst.GetVehicle(m_vehicleID);

        string a, b;
        // Each call overwrites both recipe fields, so a later query replaces an earlier one only
        // while the UID is still empty.
        ConfigItem.GetItemState(m_vehicleBaseID, out a, out b, out m_recipeID, out m_recipeUID);

        // The ability is tried only for vehicle units, because only they have an ability slot
        // shown here.
        if (checkAbility && string.IsNullOrEmpty(m_recipeUID) && cfv.UnitType == UnitType.Vehicle)
        {
            ConfigItem cfab = ConfigData.Inst.GetItem(cfv.GetBaseAbility(0).ID);
            ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfab.ID), out a, out b, out m_recipeID, out m_recipeUID);
        }

        if (checkWeapon && string.IsNullOrEmpty(m_recipeUID))
        {

            ConfigItem cfwb = ConfigData.Inst.GetItem(cfv.GetBaseWeapon(0).ID);
            ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfwb.ID), out a, out b, out m_recipeID, out m_recipeUID);
        }

        // When neither the ability nor the weapon had a UID, the vehicle's recipe is restored,
        // undoing whatever their queries wrote.
        if (string.IsNullOrEmpty(m_recipeUID))
        {
            ConfigItem.GetItemState(m_vehicleBaseID, out a, out b, out m_recipeID, out m_recipeUID);
        }
    }

    /// <summary>
    /// Fills the ability stat texts for the shown ability, by type. Refresh calls it with init true
    /// so that it can add the AbilityStatDamage or AbilityStatEffect layer. LateUpdate calls it
    /// with false, which only rewrites the texts and leaves the layer set alone.
    /// </summary>
    private void UpdateAbilityStats(bool init)
    {
		// Returns unless m_currentID is an ability ID, so in the vehicle and weapon views nothing
		// changes.
		if (!ConfigData.Inst.IsAnAbility (m_currentID)) {
			return;
		}

        ConfigAbility ca = ConfigData.Inst.GetAbility(m_currentID);
        // Cost pips: with Cost 2 and four children, children 0 and 1 show and 2 and 3 hide.
        for (int i = 0; i < m_energyCosts.transform.childCount; i++)
        {
            m_energyCosts.transform.GetChild(i).gameObject.SetActive(i < ca.Cost);
        }

        // Damage-type abilities show either Effect or the HitForce of a linked weapon. Effect-type
        // abilities show a title with EffectTime or a percentage. Types without a case change
        // nothing.
        switch (ca.Type)
        {
            case AbilityType.Mine:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    m_abilityStatDamage.text = ca.Effect.ToString();
                }
                break;
            case AbilityType.Drone:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    // Drone damage is the default weapon of the vehicle the ability spawns.
                    ConfigVehicle cvdr = ca.GetAbilityVehicle();
                    ConfigWeapon cwdr = cvdr.GetDefaultWeapon();
                    m_abilityStatDamage.text = cwdr.HitForce.ToString();
                }
                break;
            case AbilityType.Turbo:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.turbo");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.SupplyDrop:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.supply_drop");
                    // Effect is shown directly as a percentage: an Effect of 15 reads "+15%".
                    m_abilityStatEffectAmount.text = "+" + ca.Effect.ToString() + "%";
                }
                break;
            // AimedShot, RadioSilence, Ramming and RPG add no stat layer and leave the texts as
            // they were.
            case AbilityType.AimedShot:
                {
                }
                break;
            case AbilityType.RadioSilence:
                {
                }
                break;
            case AbilityType.EMPMine:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.emp_mine");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.ArtilleryStrike:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    ConfigWeapon cwart = ca.GetAbilityWeapon();
                    m_abilityStatDamage.text = cwart.HitForce.ToString();
                }
                break;
            case AbilityType.HunkerDown:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.hunker_down");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.Ramming:
                {
                }
                break;
            case AbilityType.SelfRepair:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.self_repair");
                    // Effect is a fraction scaled by 100: an Effect of 0.25 reads "+25%".
                    m_abilityStatEffectAmount.text = "+" + (MaxVehicleWeaponStatValue * ca.Effect).ToString() + "%";
                }
                break;
            case AbilityType.PerformanceBoost:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.performance_boost");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.RPG:
                {
                }
                break;
            case AbilityType.ExplosiveBarrel:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    m_abilityStatDamage.text = ca.Effect.ToString();
                }
                break;
            case AbilityType.AirStrike:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    ConfigWeapon cwair = ca.GetAbilityWeapon();
                    m_abilityStatDamage.text = cwair.HitForce.ToString();
                }
                break;
            case AbilityType.AirStrikeMolotov:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    ConfigWeapon cwan = ca.GetAbilityWeapon();
                    m_abilityStatDamage.text = cwan.HitForce.ToString();
                }
                break;
            case AbilityType.Turret:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    ConfigVehicle cvt = ca.GetAbilityVehicle();
                    ConfigWeapon cwt = cvt.GetDefaultWeapon();
                    m_abilityStatDamage.text = cwt.HitForce.ToString();
                }
                break;
            case AbilityType.ExplosiveDrone:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    m_abilityStatDamage.text = ca.Effect.ToString();
                }
                break;
            case AbilityType.Molotov:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    ConfigWeapon cwm = ca.GetAbilityWeapon();
                    m_abilityStatDamage.text = cwm.HitForce.ToString();
                }
                break;
            case AbilityType.GasCanister:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    m_abilityStatDamage.text = ca.Effect.ToString();
                }
                break;
            case AbilityType.ScatterMines:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    m_abilityStatDamage.text = ca.Effect.ToString();
                }
                break;
            case AbilityType.RollingMine:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    m_abilityStatDamage.text = ca.Effect.ToString();
                }
                break;
            case AbilityType.IncreaseRange:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.increase_range");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.IncreasePenetration:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.increase_penetration");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.IncreaseDamage:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.increase_damage");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.IncreaseAOE:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.increase_aoe");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.IncreaseROF:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatEffect);
                    }
                    m_abilityStatEffectTitle.text = LS.Get("tr.ability_stat.increase_rof");
                    m_abilityStatEffectAmount.text = ca.EffectTime.ToString();
                }
                break;
            case AbilityType.GasBurst:
                {
                    if (init)
                    {
                        m_layers.Add(AbilityStatDamage);
                    }
                    m_abilityStatDamage.text = ca.Effect.ToString();
                }
                break;
        }
    }

    /// <summary>
    /// Refreshes the weapon stat texts and bars on every frame from m_currentID. It returns unless
    /// that ID is a weapon.
    /// </summary>
    private void UpdateWeaponStats()
    {
		if (!ConfigData.Inst.IsAWeapon (m_currentID)) {
			return;
		}
			
        ConfigWeapon weapon = ConfigData.Inst.GetWeapon(m_currentID);

        m_damageText.text = weapon.HitForce.ToString();
        // Bars take a fraction: a Penetration of 40 fills 0.4 of the bar.
        m_armorPenBar.SetBar(weapon.Penetration / MaxVehicleWeaponStatValue);
        // Range is scaled by the configured maximum attack range instead of 100.
        m_rangeBar.SetBar(weapon.AttackRange / ConfigConsts.Inst.MaxWeaponAttackRange);
        m_accuracyBar.SetBar(weapon.Accuracy / MaxVehicleWeaponStatValue);
    }

    /// <summary>
    /// Refreshes the vehicle stat texts and bars on every frame. It returns unless m_currentID is a
    /// vehicle ID.
    /// </summary>
    private void UpdateVehicleStats()
    {
		if (!ConfigData.Inst.IsAVehicle (m_currentID)) {
			return;
		}

        ConfigVehicle cfv = ConfigData.Inst.GetVehicle(m_currentID);

        m_healthText.text = cfv.Health.ToString();
        // An Armor of 50 fills half of the bar.
        m_armorBar.SetBar(cfv.Armor / MaxVehicleWeaponStatValue);
        // Speed is scaled by the configured maximum vehicle speed.
        m_speedBar.SetBar(cfv.MaxSpeed / ConfigConsts.Inst.MaxVehicleSpeed);
    }

    /// <summary>
    /// Runs the per-frame work. Stats follow m_currentID, a refresh is followed by one more shader
    /// pass, renders are throttled, and a running recipe's countdown and price are re-read on every
    /// frame.
    /// </summary>
    protected void LateUpdate()
    {
        UpdateVehicleStats();
        UpdateAbilityStats(false);
        UpdateWeaponStats();

        // This second pass runs on the frame after Refresh.
        if (m_refreshOnUpdate)
        {
            UpdateShader();
            m_refreshOnUpdate = false;
        }
        UpdateRenderImages(false);

        // Same test as in Refresh. While a UID is set, the remaining time and premium price tick
        // down here.
        if (m_recipeUID != null) {
            StateRecipe rst2 = StateCrafting.Inst.FindRecipe(m_recipeID);
            m_upgradeTime.text = Utilities.TimeToString(rst2.TrueFinishedIn);
            m_getNowCost.text = StateData.SecondsToPremium(rst2.TrueFinishedIn).ToString();
        }
    }

    /// <summary>
    /// Redraws the item renders. A pending weapon render is drawn once when visible. The main
    /// render is drawn in its frame slot, or at once when forced or when a refresh is pending.
    /// </summary>
    protected void UpdateRenderImages(bool force)
    {
        // Starts from visibility, so a hidden panel skips the throttled main redraw unless it is
        // forced.
        bool perfLevelOk = Visible;
        // The weapon render is drawn once after each Refresh and is never throttled.
        if (Visible && m_weaponRenderPending)
        {
            m_weaponRenderPending = false;
            m_itemRenderWpn.ManualUpdate();
        }
        // A pending vehicle redraw turns into a forced main redraw and bypasses the frame slot.
        if (Visible && m_vehicleRenderPending)
        {
            m_vehicleRenderPending = false;
            force = true;
        }

        // With mask 1 a panel redraws every second frame. Below perf level 4 the mask is 3, so it
        // redraws every fourth frame.
        int perfLevelMask = 1;
        if (SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel < 4)
        {
            perfLevelMask = 3;
        }

        // Panels are spread across frames by sibling index. For example, index 5 with mask 3 gives
        // 1, so the panel redraws on frames 1, 5, 9 and so on.
        if ((transform.GetSiblingIndex() & perfLevelMask) != (Time.frameCount & perfLevelMask))
        {
            perfLevelOk = false;
        }
        // A forced redraw bypasses both the visibility check and the frame slot.
        if (force)
        {
            perfLevelOk = true;
        }
        // Nothing is drawn without a vehicle ID.
        if (!string.IsNullOrEmpty(m_vehicleID) && perfLevelOk)
        {
            m_itemRenderMain.ManualUpdate();
        }
    }

    /// <summary>
    /// Sets the grayscale and button colours from ownership. The vehicle shows in colour only when
    /// it is in the garage. The weapon and ability buttons are coloured only when the vehicle and
    /// that item are both owned.
    /// </summary>
    private void UpdateShader()
    {
        // Everything starts grey, and only owned items are switched to colour below.
        m_itemRenderMain.GrayScale(true);
        m_itemRenderWpn.GrayScale(true);

        // Without a vehicle ID the button colours are left as they were.
        if (m_vehicleID == null)
        {
            return;
        }
        StateVehicle vci = StateGarage.Inst.FindByID(m_vehicleID);

        // Ownership here means a garage entry, not the m_haveVehicle flag.
        if (vci != null)
        {
            m_itemRenderMain.GrayScale(false);
        }

        // Slot 0 is the base weapon and ability slot that the overview also uses.
        SetWeaponRenderColor(vci != null, 0, ref m_itemRenderWpn, ref m_buttonWpn);
        SetAbilityImageColor(vci != null, 0, ref m_buttonImageAbi, ref m_buttonAbi);
    }

    /// <summary>
    /// Shows health as three pips, with index i marked good when health is greater than i. For
    /// example, health 2 gives two good pips, and the third is bad and hidden. Health 0 shows all
    /// three as bad. Health 3 or more shows all three as good.
    /// </summary>
    public void SetHealth(int health)
    {
        for (int i = 0; i < 3; i++)
        {
            bool goodHealth = health > i;
            m_healthImages[i].sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + (goodHealth ? UIPaths.IconVehicleLifeGood : UIPaths.IconVehicleLifeBad));
            m_healthImages[i].color = goodHealth ? SingletonMono<ColorManager>.Instance.VehicleHealthGood : SingletonMono<ColorManager>.Instance.VehicleHealthBad;
            // Bad pips are hidden, except at zero health, where all three show.
            m_healthImages[i].gameObject.SetActiveIfNotActive((health == 0 ? true : goodHealth));
        }
    }

    /// <summary>
    /// Reports tutorial progress, switches to the vehicle detail view and refreshes. The
    /// third-vehicle step is reported only after its tracker step has completed.
    /// </summary>
    public void VehicleClicked()
    {
		TutorialEvents.NotifyTutorialCompleted ("mt.workshop.build");
		if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted ("mt.tracker.build_third_vehicle")) {
			TutorialEvents.NotifyTutorialCompleted ("mt.workshop.third.build");
		}
        m_view = ViewEnum.Vehicle;
        SingletonMono<UIMap>.Instance.ClickSound();
        Refresh();
    }

    /// <summary>
    /// Switches to the ability detail view. Refresh reads the new view.
    /// </summary>
    public void AbilityClicked()
    {
        m_view = ViewEnum.Ability;
        SingletonMono<UIMap>.Instance.ClickSound();
        Refresh();
    }

    public void WeaponClicked()
    {
        m_view = ViewEnum.Weapon;
        SingletonMono<UIMap>.Instance.ClickSound();
        Refresh();
    }

    /// <summary>
    /// Returns to the overview without starting anything.
    /// </summary>
    public void CancelClicked()
    {
        m_view = ViewEnum.Overview;
        SingletonMono<UIMap>.Instance.ClickSound();
        Refresh();
    }

    /// <summary>
    /// Starts m_recipeID unless a crafting recipe already exists. In that case it opens the
    /// finish-upgrade popup instead and keeps the current view. Both paths report tutorial steps,
    /// play the click sound and refresh.
    /// </summary>
    public void ConfirmClicked()
    {
		TutorialEvents.NotifyTutorialCompleted ("mt.garage.build");
        TutorialEvents.NotifyTutorialCompleted("mt.build_second_vehicle");
        TutorialEvents.NotifyTutorialCompleted("mt.workshop.build_confirm");
		if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted ("mt.tracker.build_third_vehicle")) {
			TutorialEvents.NotifyTutorialCompleted ("mt.build_third_vehicle");
		}
        // Records the scroll position through UIWorkshopLayout before the layout can change.
        SingletonMonoUI<UIWorkshopLayout>.Instance.StoreActiveScrollRectPos();
        // Any existing recipe blocks a new one from here. The popup handles finishing it.
        if (StateCrafting.Inst.Recipes.Count > 0)
        {
            UIShowHide.AuxChangeLayout("finishUpgradePopUp", true);
        }
        else
        {
            // Starts the recipe with 0 as its second argument, returns to the overview and
            // announces the inventory change.
            GameStartRecipeCommand.DoIt(m_recipeID, 0);
            m_view = ViewEnum.Overview;
            UIMapEvents.NotifyUpdateInventory();
        }
        SingletonMono<UIMap>.Instance.ClickSound();
        // Refreshes after the recipe starts, so the card shows the new crafting state and get-now
        // button.
        Refresh();
	}

    /// <summary>
    /// Publishes the lacking recipe through the static RecipeIDMissingRes before opening a popup.
    /// The finish-upgrade popup takes priority while any recipe exists.
    /// </summary>
    public void MissingResClicked()
    {
        RecipeIDMissingRes = m_recipeID;

        SingletonMonoUI<UIWorkshopLayout>.Instance.StoreActiveScrollRectPos();
        if (StateCrafting.Inst.Recipes.Count > 0)
        {
            UIShowHide.AuxChangeLayout("finishUpgradePopUp", true);
        }
        else
        {
            UIShowHide.AuxChangeLayout("missingResourcesPopUp", true);
        }
        SingletonMono<UIMap>.Instance.ClickSound();
        Refresh();
    }

    /// <summary>
    /// Refreshes first and then opens the finish-upgrade popup for the running recipe.
    /// </summary>
    public void GetNowClicked()
    {
        SingletonMonoUI<UIWorkshopLayout>.Instance.StoreActiveScrollRectPos();
        SingletonMono<UIMap>.Instance.ClickSound();
        Refresh();
        UIShowHide.AuxChangeLayout("finishUpgradePopUp", true);
    }
    #endregion INTERFACE

    /// <summary>
    /// Fills the upgrade texts by comparing the owned ability with the recipe's output, choosing by
    /// the old ability's type. Refresh passes m_upgradeImprovement and m_upgradeInfo, and the body
    /// writes those same fields directly. Damage-type abilities also add the WeaponUpgrade layer.
    /// </summary>
    private void SetAbilityImprovement(ConfigAbility oldAbility, ConfigAbility newAbility, ref Text upgradeImprovement, ref Text upgradeInfo)
    {
        switch (oldAbility.Type)
        {
            case AbilityType.Mine:
                {
                    // Mines compare raw Effect. For example, 20 now and 25 next gives "+5".
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.mine");
                    m_upgradeImprovement.text = "+" + (newAbility.Effect - oldAbility.Effect).ToString();
                }
                break;
            case AbilityType.Drone:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.drone");
                    ConfigVehicle cvd1 = oldAbility.GetAbilityVehicle();
                    ConfigVehicle cvd2 = newAbility.GetAbilityVehicle();
                    ConfigWeapon cwd1 = cvd1.GetDefaultWeapon();
                    ConfigWeapon cwd2 = cvd2.GetDefaultWeapon();
                    // Drone upgrades compare the HitForce of the spawned vehicle's default weapon.
                    m_upgradeImprovement.text = "+" + (cwd2.HitForce - cwd1.HitForce).ToString();
                }
                break;
            case AbilityType.Turbo:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.turbo");
                    // Duration-type abilities compare EffectTime and add no extra layer.
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.SupplyDrop:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.supply_drop");
                    // Shows the relative increase. For example, Effect 0.2 now and 0.25 next gives
                    // 100 × 0.25 / 0.2 − 100 = 25, shown as "+25%".
                    m_upgradeImprovement.text = "+" + Mathf.RoundToInt(100 * newAbility.Effect / oldAbility.Effect - 100).ToString() + "%";
                }
                break;
            // AimedShot, RadioSilence, Ramming and RPG clear both texts, so the upgrade info shows
            // blank.
            case AbilityType.AimedShot:
                {
                    m_upgradeInfo.text = "";
                    m_upgradeImprovement.text = "";
                }
                break;
            case AbilityType.RadioSilence:
                {
                    m_upgradeInfo.text = "";
                    m_upgradeImprovement.text = "";
                }
                break;
            case AbilityType.EMPMine:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.emp_mine");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.ArtilleryStrike:
                // Artillery strike compares the HitForce of the linked weapon.
                m_layers.Add(WeaponUpgrade);
                m_upgradeInfo.text = LS.Get("tr.ability_effect.artillery_strike");
                ConfigWeapon cwd1a = oldAbility.GetAbilityWeapon();
                ConfigWeapon cwd2a = newAbility.GetAbilityWeapon();
                m_upgradeImprovement.text = "+" + (cwd2a.HitForce - cwd1a.HitForce).ToString();
                break;
            case AbilityType.HunkerDown:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.hunker_down");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.Ramming:
                {
                    m_upgradeInfo.text = "";
                    m_upgradeImprovement.text = "";
                }
                break;
            case AbilityType.SelfRepair:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.self_repair");
                    // Uses the same relative formula as SupplyDrop.
                    m_upgradeImprovement.text = "+" + Mathf.RoundToInt(100 * newAbility.Effect / oldAbility.Effect - 100).ToString() + "%";
                }
                break;
            case AbilityType.PerformanceBoost:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.performance_boost");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.RPG:
                {
                    m_upgradeInfo.text = "";
                    m_upgradeImprovement.text = "";
                }
                break;
            case AbilityType.ExplosiveBarrel:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.explosive_barrel");
                    m_upgradeImprovement.text = "+" + (newAbility.Effect - oldAbility.Effect).ToString();
                }
                break;
            case AbilityType.AirStrike:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.air_strike");
                    ConfigWeapon cwo1 = oldAbility.GetAbilityWeapon();
                    ConfigWeapon cwo2 = newAbility.GetAbilityWeapon();
                    m_upgradeImprovement.text = "+" + (cwo2.HitForce - cwo1.HitForce).ToString();
                }
                break;
            case AbilityType.AirStrikeMolotov:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.air_strike_molotov");
                    ConfigWeapon cwo1am = oldAbility.GetAbilityWeapon();
                    ConfigWeapon cwo2am = newAbility.GetAbilityWeapon();
                    m_upgradeImprovement.text = "+" + (cwo2am.HitForce - cwo1am.HitForce).ToString();
                }
                break;
            case AbilityType.Turret:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.turret");
                    ConfigVehicle cvd1t = oldAbility.GetAbilityVehicle();
                    ConfigVehicle cvd2t = newAbility.GetAbilityVehicle();
                    ConfigWeapon cwd1t = cvd1t.GetDefaultWeapon();
                    ConfigWeapon cwd2t = cvd2t.GetDefaultWeapon();
                    m_upgradeImprovement.text = "+" + (cwd2t.HitForce - cwd1t.HitForce).ToString();
                }
                break;
            case AbilityType.ExplosiveDrone:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.explosive_drone");
                    m_upgradeImprovement.text = "+" + (newAbility.Effect - oldAbility.Effect).ToString();
                }
                break;
            case AbilityType.Molotov:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.molotov");
                    ConfigWeapon cwo1m = oldAbility.GetAbilityWeapon();
                    ConfigWeapon cwo2m = newAbility.GetAbilityWeapon();
                    m_upgradeImprovement.text = "+" + (cwo2m.HitForce - cwo1m.HitForce).ToString();
                }
                break;
            case AbilityType.GasCanister:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.gas_canister");
                    m_upgradeImprovement.text = "+" + (newAbility.Effect - oldAbility.Effect).ToString();
                }
                break;
            case AbilityType.ScatterMines:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.scatter_mines");
                    m_upgradeImprovement.text = "+" + (newAbility.Effect - oldAbility.Effect).ToString();
                }
                break;
            case AbilityType.RollingMine:
                {
                    m_layers.Add(WeaponUpgrade);
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.rolling_mine");
                    m_upgradeImprovement.text = "+" + (newAbility.Effect - oldAbility.Effect).ToString();
                }
                break;
            case AbilityType.IncreaseRange:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.increase_range");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.IncreasePenetration:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.increase_penetration");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.IncreaseDamage:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.increase_damage");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.IncreaseAOE:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.increase_aoe");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.IncreaseROF:
                {
                    m_upgradeInfo.text = LS.Get("tr.ability_effect.increase_rof");
                    m_upgradeImprovement.text = "+" + (newAbility.EffectTime - oldAbility.EffectTime).ToString();
                }
                break;
            case AbilityType.GasBurst:
                m_layers.Add(WeaponUpgrade);
                m_upgradeInfo.text = LS.Get("tr.ability_effect.gas_burst");
                m_upgradeImprovement.text = "+" + (newAbility.Effect - oldAbility.Effect).ToString();
                break;
        }
    }
    #region Helper Methods
    /// <summary>
    /// Adds the lock layer and fills the minimum level when the item is locked and not owned.
    /// Otherwise it leaves the layer set and the text alone.
    /// </summary>
    private void SetItemLock(ConfigItem cfi, string layer, ref Text text)
    {
        string a, b, c, d;
        ConfigItem.ItemState state = ConfigItem.ItemState.None;
        state = ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfi.ID), out a, out b, out c, out d);

        a = (a != null) ? a : b;
        // Both conditions must hold. An owned item never shows as locked here.
        if ((state & ConfigItem.ItemState.Have) == 0 && (state & ConfigItem.ItemState.Locked) != 0)
        {
            m_layers.Add(layer);
            // The minimum level comes from the fallback ID b that the state query returned.
            ConfigItem cfiWL = ConfigData.Inst.GetItem(b);
            text.text = cfiWL.MinimumLevel.ToString();
        }
    }

    /// <summary>
    /// Greys out the weapon render and the button unless the vehicle is present and its base weapon
    /// in slot idx is owned.
    /// </summary>
    private void SetWeaponRenderColor(bool haveVehicle, int idx, ref UIItemRender uiItemRender, ref Image weaponButton)
    {
        // With a missing render or button nothing is changed.
        if (uiItemRender != null && weaponButton != null)
        {
            if (haveVehicle)
            {
                string a, b, c, d;
                ConfigVehicle cfv = ConfigData.Inst.GetVehicle(m_vehicleID);

                ConfigItem cfgw = ConfigData.Inst.GetItem(cfv.GetBaseWeapon(idx).ID);
                
                ConfigItem.ItemState state = ConfigItem.ItemState.None;
                state = ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfgw.ID), out a, out b, out c, out d);

                // The render and the button follow the same Have test: grey when not owned,
                // coloured when owned.
                uiItemRender.GrayScale((state & ConfigItem.ItemState.Have) == 0 ? true : false);
                weaponButton.color = (state & ConfigItem.ItemState.Have) == 0 ? DisabledButtonColor : Color.white;
            }
            else
            {
                uiItemRender.GrayScale(true);
                weaponButton.color = DisabledButtonColor;
            }
        }
    }

    /// <summary>
    /// Colours the ability icon and button from ownership. Both start disabled and turn white only
    /// for an owned vehicle unit whose ability in slot idx is owned.
    /// </summary>
    private void SetAbilityImageColor(bool haveVehicle, int idx, ref Image abilityImage, ref Image abilityButton)
    {
        // Disabled is the default, so a missing vehicle, a non-vehicle unit or an unowned ability
        // all leave both grey.
        abilityImage.color = DisabledButtonColor;
        abilityButton.color = DisabledButtonColor;

        if (haveVehicle)
        {
            string a, b, c, d;
            ConfigVehicle cfv = ConfigData.Inst.GetVehicle(m_vehicleID);
            // Only vehicle units have an ability slot. Other unit types stay grey.
            if (cfv.UnitType == UnitType.Vehicle)
            {
                ConfigItem cfi = ConfigData.Inst.GetItem(cfv.GetBaseAbility(idx).ID);

                ConfigItem.ItemState state = ConfigItem.ItemState.None;
                state = ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfi.ID), out a, out b, out c, out d);

                // This colour is the same mid grey as DisabledButtonColor.
                abilityImage.color = (state & ConfigItem.ItemState.Have) == 0 ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;
                abilityButton.color = (state & ConfigItem.ItemState.Have) == 0 ? DisabledButtonColor : Color.white;
            }
        }
    }

    /// <summary>
    /// Returns the owned ID for the item's base ID, and the fallback ID when nothing is owned. It
    /// returns null only when both are null.
    /// </summary>
    private string GetItemCurrentID(ConfigItem cfi)
    {
        string a, b, c, d;
        ConfigItem.GetItemState(ConfigItem.ParseBaseID(cfi.ID), out a, out b, out c, out d);
        a = (a != null) ? a : b;

        return a;
    }
    #endregion

    /* UIShowHideChildrenLayerIfc INTERFACE */
    GameObject UIShowHideChildrenLayerIfc.gameObject { get { return base.gameObject; } }
}
