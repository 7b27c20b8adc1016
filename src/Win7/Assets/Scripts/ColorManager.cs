/*
 * Holds the game's shared UI colors and one gradient, grouped in the Inspector into shared, combat
 * and big map sections, and exposes each through a read-only property. Every value comes from
 * serialized data on the component; no code here sets or changes them.
 */
using UnityEngine;

public class ColorManager : SingletonMono<ColorManager>
{
    //Shared
    [SerializeField, Header("Shared")]
    private Color m_uiGreen;
    /// <summary>
    /// SerializeField lets Unity store these private fields and show them in the Inspector, while
    /// other code reads them only through the properties below; an unset field keeps the default
    /// Color.
    /// </summary>
    [SerializeField]
    private Color m_uiRed;

    //Combat
    [SerializeField, Header("Combat")]
    private Gradient m_targetLineGradient;
    [SerializeField]
    private Color m_healText;
    [SerializeField]
    private Color m_normalDamageText;
    [SerializeField]
    private Color m_criticalDamageText;
    [SerializeField]
    private Color m_noDamageText;

    /// <summary>
    /// Each area kind has its own field and property, so adding a kind means adding both.
    /// </summary>
    [SerializeField]
    private Color m_areaEnergyColor;
    [SerializeField]
    private Color m_areaHealColor;
    [SerializeField]
    private Color m_areaLookoutColor;
    [SerializeField]
    private Color m_areaCaptureColor;
    [SerializeField]
    private Color m_areaMinefieldColor;

    /// <summary>
    /// Two independent pairs for range display, start and end plus primary night and day; nothing
    /// here blends or picks between them.
    /// </summary>
    [SerializeField]
    private Color m_rangeVisibilityStart;
    [SerializeField]
    private Color m_rangeVisibilityEnd;
    [SerializeField]
    private Color m_rangeVisibilityPrimaryNight;
    [SerializeField]
    private Color m_rangeVisibilityPrimaryDay;

    /// <summary>
    /// Enemy and friendly selection colors are separate values, each set on its own in the
    /// Inspector.
    /// </summary>
    [SerializeField]
    private Color m_selectHelperEnemy;
    [SerializeField]
    private Color m_selectHelperFriendly;


    //Bigmap
    [SerializeField, Header("Bigmap")]
    private Color m_itemAvailable;
    [SerializeField]
    private Color m_itemUnavailable;
    [SerializeField]
    private Color m_dailyMission;
    [SerializeField]
    private Color m_storyMission;
    [SerializeField]
    private Color m_taskReady;
    [SerializeField]
    private Color m_taskDone;
    [SerializeField]
    private Color m_vehicleHealthGood;
    [SerializeField]
    private Color m_vehicleHealthBad;
    [SerializeField]
    private Color m_notificationCanBuild;
    [SerializeField]
    private Color m_notificationMissingRes;
    [SerializeField]
    private Color m_notificationDisabled;

    //Garage
    [SerializeField]
    private Color m_vehicleStatsColor;

    /// <summary>
    /// Properties only have getters; Color is a struct, so callers receive a copy and can't change
    /// the stored value.
    /// </summary>
    public Color UIGreen
    {
        get { return m_uiGreen; }
    }
    public Color UIRed
    {
        get { return m_uiRed; }
    }

    /// <summary>
    /// Gradient is a reference type, so callers get the stored object itself, and changing its keys
    /// changes it for every other user.
    /// </summary>
    public Gradient TargetLineGradient
    {
        get { return m_targetLineGradient; }
    }
    public Color HealText
    {
        get { return m_healText; }
    }
    public Color NormalDamageText
    {
        get { return m_normalDamageText; }
    }
    public Color CriticalDamageText
    {
        get { return m_criticalDamageText; }
    }
    public Color NoDamageText
    {
        get { return m_noDamageText; }
    }

    public Color AreaEnergyColor
    {
        get { return m_areaEnergyColor; }
    }

    public Color AreaHealColor
    {
        get { return m_areaHealColor; }
    }

    public Color AreaLookoutColor
    {
        get { return m_areaLookoutColor; }
    }

    public Color AreaCaptureColor
    {
        get { return m_areaCaptureColor; }
    }

    public Color AreaMinefieldColor
    {
        get { return m_areaMinefieldColor; }
    }

    public Color RangeVisibilityStart
    {
        get { return m_rangeVisibilityStart; }
    }

    public Color RangeVisibilityEnd
    {
        get { return m_rangeVisibilityEnd; }
    }

    public Color RangeVisibilityPrimaryNight
    {
        get { return m_rangeVisibilityPrimaryNight; }
    }

    public Color RangeVisibilityPrimaryDay
    {
        get { return m_rangeVisibilityPrimaryDay; }
    }

    public Color SelectHelperEnemy
    {
        get { return m_selectHelperEnemy; }
    }

    public Color SelectHelperFriendly
    {
        get { return m_selectHelperFriendly; }
    }

    public Color ItemAvailable
    {
        get { return m_itemAvailable; }
    }

    public Color ItemUnavailable
    {
        get { return m_itemUnavailable; }
    }

    public Color DailyMisson
    {
        get { return m_dailyMission; }
    }

    public Color StoryMission
    {
        get { return m_storyMission; }
    }

    public Color TaskReady
    {
        get { return m_taskReady; }
    }

    public Color TaskDone
    {
        get { return m_taskDone; }
    }

    public Color VehicleHealthGood
    {
        get { return m_vehicleHealthGood; }
    }

    public Color VehicleHealthBad
    {
        get { return m_vehicleHealthBad; }
    }
    public Color NotificationCanBuild
    {
        get { return m_notificationCanBuild; }
    }

    public Color NotificationMissingRes
    {
        get { return m_notificationMissingRes; }
    }

    public Color NotificationDisabled
    {
        get { return m_notificationDisabled; }
    }

    /// <summary>
    /// Its backing field has no Header attribute, so the Inspector shows it under the Bigmap
    /// heading, not a Garage one.
    /// </summary>
    public Color VehicleStatsColor
    {
        get { return m_vehicleStatsColor; }
    }
}
