/*
 * Refreshes the map's upgrade notifications every frame from UIMap counts for vehicles, weapons
 * and abilities. Each category has two counts: upgrades that can be built, and upgrades missing
 * resources. The label shows the buildable count when it is above zero, otherwise the
 * missing-resource count. The icon colour is chosen the same way, falling back to the disabled
 * colour when both are zero. A label pulses when its buildable count rises above the previous
 * frame's value. The garage button group and notification container are hidden whenever
 * UICommon.ActiveWorkshopItem reports true.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handle the big map buttons and their upgrade notifications.  
/// </summary>
public class UIBigMapButtons : SingletonMono<UIBigMapButtons> {
    /* for the inspector */
    [SerializeField]
    private GameObject m_missionsNotifcation;
    
    [SerializeField]
    private GameObject m_helpNotification;
    // we still use these buttons, but the graphics now represent build vehicle, weapon or ability
    [SerializeField]
    private GameObject m_garageButtonGroup;
    
    [SerializeField]
    private UIItemRender m_garageItem;

    [SerializeField]
    private Image m_abilityImage;

    [SerializeField]
    private GameObject m_garageProgressGroup;
    
    [SerializeField]
    private Image m_garageProgressBar;
    
    [SerializeField]
    private Text m_garageProgressTimer;

    /// <summary>
    /// Only shown when the garage buttons are visible, some upgrade count is nonzero and
    /// CheckVehiclesCount is above zero.
    /// </summary>
    [SerializeField]
    private GameObject m_notificationsContainer;
    [SerializeField]
    private Image m_vehiclesImage;

    [SerializeField]
    private Image m_weaponsImage;

    [SerializeField]
    private Image m_abilitiesImage;

    [SerializeField]
    private Text m_vehiclesText;

    [SerializeField]
    private Text m_weaponsText;

    [SerializeField]
    private Text m_abilitiesText;

    protected void Awake()
    {
        base.Awake();
        DebugUtils.Assert(m_missionsNotifcation != null, "m_missionsNotifcation");
        DebugUtils.Assert(m_helpNotification != null, "m_helpNotification");
        DebugUtils.Assert(m_garageButtonGroup != null, "m_garageButtonGroup");
        DebugUtils.Assert(m_garageItem != null, "m_garageItem");
        DebugUtils.Assert(m_abilityImage != null, "m_abilityImage");
        DebugUtils.Assert(m_garageProgressGroup != null, "m_garageProgressGroup");
        DebugUtils.Assert(m_garageProgressBar != null, "m_garageProgressBar");
        DebugUtils.Assert(m_garageProgressTimer != null, "m_garageProgressTimer");
        DebugUtils.Assert(m_notificationsContainer != null, "m_notificationsContainer");
        DebugUtils.Assert(m_vehiclesImage != null, "m_vehiclesImage");
        DebugUtils.Assert(m_weaponsImage != null, "m_weaponsImage");
        DebugUtils.Assert(m_abilitiesImage != null, "m_abilitiesImage");
        DebugUtils.Assert(m_vehiclesText != null, "m_vehiclesText");
        DebugUtils.Assert(m_weaponsText != null, "m_weaponsText");
        DebugUtils.Assert(m_abilitiesText != null, "m_abilitiesText");
        // These are starting states only; Update resets the help notification, button group and
        // container from the first frame.
        m_helpNotification.SetActive(false);
        m_garageButtonGroup.SetActive(true);
        m_garageProgressGroup.SetActive(false);
        m_garageItem.gameObject.SetActive(false);
        m_abilityImage.gameObject.SetActive(false);
        m_notificationsContainer.SetActive(false);    
    }

    /// <summary>
    /// These counters are static, so all instances share them and they outlive any single instance.
    /// Starting at -1 makes the first frame with a positive count trigger a pulse.
    /// </summary>
    static int m_prevVehicleUpgrades = -1;
    static int m_prevWeaponUpgrades = -1;
    static int m_prevAbilityUpgrades = -1;

    private void Update()
    {
        // Forced off every frame, so anything that turns it on elsewhere is undone here.
        m_helpNotification.SetActive(false);
        if (SingletonMono<UIMap>.Created)
        {
            m_missionsNotifcation.SetActive(SingletonMono<UIMap>.Instance.MissionNotifications > 0);
            // Example: VehicleUpgrades 0 and VehicleUpgradesMR 2 give the label "2" and the
            // NotificationMissingRes colour. VehicleUpgrades 3 gives "3" in NotificationCanBuild,
            // whatever the missing-resource count is.
            m_vehiclesText.text = SingletonMono<UIMap>.Instance.VehicleUpgrades > 0 ? SingletonMono<UIMap>.Instance.VehicleUpgrades.ToString() : SingletonMono<UIMap>.Instance.VehicleUpgradesMR.ToString();
            m_weaponsText.text = SingletonMono<UIMap>.Instance.WeaponUpgrades > 0 ? SingletonMono<UIMap>.Instance.WeaponUpgrades.ToString(): SingletonMono<UIMap>.Instance.WeaponUpgradesMR.ToString();
            m_abilitiesText.text = SingletonMono<UIMap>.Instance.AbilityUpgrades > 0 ? SingletonMono<UIMap>.Instance.AbilityUpgrades.ToString() : SingletonMono<UIMap>.Instance.AbilityUpgradesMR.ToString();
            m_vehiclesImage.color = SingletonMono<UIMap>.Instance.VehicleUpgrades > 0 ? SingletonMono<ColorManager>.Instance.NotificationCanBuild : (SingletonMono<UIMap>.Instance.VehicleUpgradesMR > 0 ? SingletonMono<ColorManager>.Instance.NotificationMissingRes : SingletonMono<ColorManager>.Instance.NotificationDisabled);
            m_weaponsImage.color = SingletonMono<UIMap>.Instance.WeaponUpgrades > 0 ? SingletonMono<ColorManager>.Instance.NotificationCanBuild : (SingletonMono<UIMap>.Instance.WeaponUpgradesMR > 0 ? SingletonMono<ColorManager>.Instance.NotificationMissingRes : SingletonMono<ColorManager>.Instance.NotificationDisabled);
            m_abilitiesImage.color = SingletonMono<UIMap>.Instance.AbilityUpgrades > 0 ? SingletonMono<ColorManager>.Instance.NotificationCanBuild : (SingletonMono<UIMap>.Instance.AbilityUpgradesMR > 0 ? SingletonMono<ColorManager>.Instance.NotificationMissingRes : SingletonMono<ColorManager>.Instance.NotificationDisabled);
            
            // A pulse needs more than one vehicle and a buildable count that grew since the last
            // frame. A drop from 3 to 2 does not pulse, but a rise from 2 to 3 does.
            if (SingletonMono<UIMap>.Instance.CheckVehiclesCount > 1 && SingletonMono<UIMap>.Instance.VehicleUpgrades > 0 && SingletonMono<UIMap>.Instance.VehicleUpgrades > m_prevVehicleUpgrades)
            { 
                // Cancelling first stops a running pulse from stacking with the new one. The new
                // tween scales from 1 to 1.5 over 0.3 seconds and ping-pongs 4 times.
                LeanTween.cancel(m_vehiclesText.gameObject);
                LeanTween.scale(m_vehiclesText.gameObject,Vector3.one * 1.5f, 0.3f).setFrom(Vector3.one).setLoopPingPong(4).setEase(LeanTweenType.easeInOutBounce);
            }
            // Stored on every frame, even without a pulse, so the next comparison is always
            // against the latest value.
            m_prevVehicleUpgrades = SingletonMono<UIMap>.Instance.VehicleUpgrades;
            if (SingletonMono<UIMap>.Instance.CheckVehiclesCount > 1 && SingletonMono<UIMap>.Instance.WeaponUpgrades > 0 && SingletonMono<UIMap>.Instance.WeaponUpgrades > m_prevWeaponUpgrades)
            { 
                LeanTween.cancel(m_weaponsText.gameObject);
                LeanTween.scale(m_weaponsText.gameObject,Vector3.one * 1.5f, 0.3f).setFrom(Vector3.one).setLoopPingPong(4).setEase(LeanTweenType.easeInOutBounce);
            }
            m_prevWeaponUpgrades = SingletonMono<UIMap>.Instance.WeaponUpgrades;
            if (SingletonMono<UIMap>.Instance.CheckVehiclesCount > 1 && SingletonMono<UIMap>.Instance.AbilityUpgrades > 0 && SingletonMono<UIMap>.Instance.AbilityUpgrades > m_prevAbilityUpgrades)
            {
                LeanTween.cancel(m_abilitiesText.gameObject);
                LeanTween.scale(m_abilitiesText.gameObject,Vector3.one * 1.5f, 0.3f).setFrom(Vector3.one).setLoopPingPong(4).setEase(LeanTweenType.easeInOutBounce);
            }
            m_prevAbilityUpgrades = SingletonMono<UIMap>.Instance.AbilityUpgrades;
        }

        // ActiveWorkshopItem gets the progress group, timer, bar, item render and ability image to
        // work with. When it returns true, the button group is hidden.
        bool active = !UICommon.ActiveWorkshopItem(null, m_garageProgressGroup, 
            m_garageProgressTimer, m_garageProgressBar, m_garageItem, m_abilityImage);
        m_garageButtonGroup.SetActive(active);
        // True if any of the six counts is nonzero, including the counts of upgrades missing
        // resources.
        bool hasUpgrade = SingletonMono<UIMap>.Instance.VehicleUpgrades != 0|| SingletonMono<UIMap>.Instance.WeaponUpgrades != 0 || SingletonMono<UIMap>.Instance.AbilityUpgrades != 0 || SingletonMono<UIMap>.Instance.VehicleUpgradesMR != 0 || SingletonMono<UIMap>.Instance.WeaponUpgradesMR != 0 || SingletonMono<UIMap>.Instance.AbilityUpgradesMR != 0;

        m_notificationsContainer.SetActiveIfNotActive(active && hasUpgrade && SingletonMono<UIMap>.Instance.CheckVehiclesCount > 0);
    }

    /// <summary>
    /// Plays the click sound, reports the "mt.missions_button" tutorial step as completed, then
    /// opens the "missions" layout.
    /// </summary>
    public void MissionsClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        TutorialEvents.NotifyTutorialCompleted("mt.missions_button");
        UIShowHide.AuxChangeLayout("missions", true);
    }
}
