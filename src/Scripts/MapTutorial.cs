/*
 * Builds and runs the map-screen tutorial flow. Init calls CreateFirstTutorial only when the
 * GameApplication singleton exists and its TutorialInEditor flag is set. CreateFirstTutorial
 * registers TutorialContainer objects made of TutorialItem steps and boolean gates, with every
 * gate fixed from the player's level, garage and convoy state at that moment, and then reports
 * steps the player has already passed as completed through TutorialEvents. Many items name a show
 * method of this class (bubble, finger, popup, Ken Burns slide or intro end); when invoked with an
 * item, that method builds its UI, stores it in the item's CustomData and installs show and
 * destroy callbacks that later act on that same object. While enabled, the component also turns UI
 * layout changes into pop and push notifications for matching containers, and map node arrivals
 * into trigger and completion notifications.
 */
using UnityEngine;

/// <summary>
/// A singleton component; its show methods are handed to TutorialItem constructors as delegates, so
/// they run against this instance and its serialized UI container.
/// </summary>
public class MapTutorial : SingletonMono<MapTutorial>
{

    /// <summary>
    /// Level thresholds compared with StateData.Inst.Level inside CreateFirstTutorial. The
    /// comparisons run once, when the containers are built, so a level gained afterwards does not
    /// change a gate already added. For example, at level 5 the missions gate (Level &lt;= 5) is
    /// true; at level 6 it is false and mt.missions_button is reported completed.
    /// </summary>
    public static readonly int MissionsTutorialTriggerLevel = 5;
    public static readonly int WorkshopTabsTutorialTriggerLevel = 7;
    public static readonly int CampTutorialsDoneLevel = 7;


    /// <summary>
    /// Base IDs looked up through StateGarage.Inst.FindByBaseID by DoesPlayerHaveVehicle and
    /// DoesVehicleHaveDriver. They must match the garage's base IDs exactly, trailing period
    /// included. Otherwise both checks report no vehicle, and the related tutorials stay open until
    /// the level threshold is passed.
    /// </summary>
    public static readonly string SecondVehicleBaseID = "vh_loader.";
    public static readonly string ThirdVehicleBaseID = "vh_rig_artillery.";
    public static readonly string SecondDriverID = "dr_driver2";
    public static readonly string ThirdDriverID = "dr_driver3";

    /// <summary>
    /// Levels above SecondVehicleLevel or ThirdVehicleLevel count as already owning and equipping
    /// that vehicle, whatever the garage holds, so at level 4 the second-vehicle build and equip
    /// steps are marked completed. FirstFightsLevel gates the first fights, SellCowInCityLevel
    /// gates the shelter and city steps, and above FirstFactoryLevel tc.factory_tutorial is marked
    /// completed.
    /// </summary>
    public static readonly int SecondVehicleLevel = 3;
    public static readonly int ThirdVehicleLevel = 6;
    public static readonly int FirstFightsLevel = 1;
    public static readonly int SellCowInCityLevel = 2;
    public static readonly int FirstFactoryLevel = 5;

    /// <summary>
    /// The parent for Ken Burns popups and finger prefabs, switched on in OnEnable. It must be
    /// assigned in the inspector, because OnEnable dereferences it without a check.
    /// </summary>
    [SerializeField] private RectTransform m_tutorialUIContainer;
    public RectTransform TutorialUIContainer { get { return m_tutorialUIContainer; } }

    /// <summary>
    /// The bubble side passed as Params[1] to PersistentConvoyBubble. The hosted helpers unbox it
    /// as int and compare it with 1, so declaration order matters: Right (1) gives a pivot x of
    /// -0.3 and Left (0) gives 1.3.
    /// </summary>
    public enum TutAlign
    {
        Left,
        Right,
    }

    /// <summary>
    /// The layout last seen by HandleOnLayoutChangedDelegate, kept so the next change can pop that
    /// layout's container. Its starting value matches no case, so the first change only pushes.
    /// </summary>
    private string m_previousLayout = string.Empty;

    void OnEnable()
    {
        // Subscribed here and removed in OnDisable. Removal works with a fresh delegate instance
        // because delegates compare equal by target and method, so each enable and disable pair
        // leaves no extra handler behind.
        UIShowHide.OnLayoutChangedDelegate += new UIShowHide.ShowLayoutDelegate(HandleOnLayoutChangedDelegate);
        UIMapEvents.OnArriveAtNode += OnArriveAtNode;

        m_tutorialUIContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Maps a layout name to a tutorial container ID, pops the container of the layout being left,
    /// pushes the container of the layout being entered, and records the new layout. Example: going
    /// from "missions" to "settings" pops tc.missions_tutorial, pushes tc.settings_tutorial and
    /// stores "settings". An unlisted layout sends nothing but is still stored, so leaving it later
    /// pops nothing. Re-entering the same layout pops and then pushes the same ID.
    /// </summary>
    private void HandleOnLayoutChangedDelegate(string layout)
    {
        // Both switches must list the same layouts with the same IDs. Each ID must also match a
        // container name created in CreateFirstTutorial, including the spelling
        // tc.leadearboard_tutorial and the _hack suffixes. A mismatch leaves a container pushed
        // but never popped, or the reverse.
        switch (m_previousLayout)
        {
            case "leaderboard":
                TutorialEvents.NotifyTutorialPop("tc.leadearboard_tutorial");
                break;
            case "missions":
                TutorialEvents.NotifyTutorialPop("tc.missions_tutorial");
                break;
            case "resources":
                TutorialEvents.NotifyTutorialPop("tc.resources_tutorial");
                break;
            case "settings":
                TutorialEvents.NotifyTutorialPop("tc.settings_tutorial");
                break;
            case "battlePopUp":
                TutorialEvents.NotifyTutorialPop("tc.battle_tutorial");
                break;
            case "missionRewardPopUp":
                TutorialEvents.NotifyTutorialPop("tc.missionReward_tutorial");
                break;
            case "levelupPopUp":
                TutorialEvents.NotifyTutorialPop("tc.levelUp_tutorial");
                break;
            case "outOfFuel":
                TutorialEvents.NotifyTutorialPop("tc.outOfFuel_tutorial");
                break;
            case "buyMoreFuel":
                TutorialEvents.NotifyTutorialPop("tc.buyMoreFuel_tutorial");
                break;
            case "credits":
                TutorialEvents.NotifyTutorialPop("tc.credits_tutorial");
                break;
            case "playerInfo":
                TutorialEvents.NotifyTutorialPop("tc.playerInfo_tutorial");
                break;
            case "ambushPopUp":
                TutorialEvents.NotifyTutorialPop("tc.ambush_tutorial");
                break;
            case "driverPopup":
                TutorialEvents.NotifyTutorialPop("tc.driver_tutorial");
                break;
            case "collectPopUp":
                TutorialEvents.NotifyTutorialPop("tc.collect_tutorial");
                break;
            case "garageAbility":
                TutorialEvents.NotifyTutorialPop("tc.garageAbility_tutorial");
                break;
            case "garageWeapon":
                TutorialEvents.NotifyTutorialPop("tc.garageWeapon_tutorial");
                break;
            case "premiumShopScreen":
                TutorialEvents.NotifyTutorialPop("tc.premiumShopScreen_tutorial");
                break;
            case "finishUpgradePopUp":
                TutorialEvents.NotifyTutorialPop("tc.finishUpgrade_tutorial");
                break;
            case "premiumRepairPopUp":
                TutorialEvents.NotifyTutorialPop("tc.premiumRepair_tutorial");
                break;
            case "taskCompletedPopUp":
                TutorialEvents.NotifyTutorialPop("tc.taskCompleted_hack");
                break;
            case "missionWelcome":
                TutorialEvents.NotifyTutorialPop("tc.missionWelcome_hack");
                break;
            case "playerName":
                TutorialEvents.NotifyTutorialPop("tc.playerName_tutorial");
                break;
            case "confirmCollect":
                TutorialEvents.NotifyTutorialPop("tc.confirmCollect_tutorial");
                break;
            case "missingResourcesPopUp":
                TutorialEvents.NotifyTutorialPop("tc.missingResourcesPopUp_tutorial");
                break;
            case "productionMissingResourcesPopUp":
                TutorialEvents.NotifyTutorialPop("tc.productionMissingResourcesPopUp_tutorial");
                break;

            default:
                break;
        }

        // This is the same mapping as above, applied to the incoming layout; when a layout is
        // added, update both lists together.
        switch (layout)
        {
            case "leaderboard":
                TutorialEvents.NotifyTutorialPush("tc.leadearboard_tutorial");
                break;
            case "missions":
                TutorialEvents.NotifyTutorialPush("tc.missions_tutorial");
                break;
            case "resources":
                TutorialEvents.NotifyTutorialPush("tc.resources_tutorial");
                break;
            case "settings":
                TutorialEvents.NotifyTutorialPush("tc.settings_tutorial");
                break;
            case "battlePopUp":
                TutorialEvents.NotifyTutorialPush("tc.battle_tutorial");
                break;
            case "missionRewardPopUp":
                TutorialEvents.NotifyTutorialPush("tc.missionReward_tutorial");
                break;
            case "levelupPopUp":
                TutorialEvents.NotifyTutorialPush("tc.levelUp_tutorial");
                break;
            case "outOfFuel":
                TutorialEvents.NotifyTutorialPush("tc.outOfFuel_tutorial");
                break;
            case "buyMoreFuel":
                TutorialEvents.NotifyTutorialPush("tc.buyMoreFuel_tutorial");
                break;
            case "credits":
                TutorialEvents.NotifyTutorialPush("tc.credits_tutorial");
                break;
            case "playerInfo":
                TutorialEvents.NotifyTutorialPush("tc.playerInfo_tutorial");
                break;
            case "ambushPopUp":
                TutorialEvents.NotifyTutorialPush("tc.ambush_tutorial");
                break;
            case "driverPopup":
                TutorialEvents.NotifyTutorialPush("tc.driver_tutorial");
                break;
            case "collectPopUp":
                TutorialEvents.NotifyTutorialPush("tc.collect_tutorial");
                break;
            case "garageAbility":
                TutorialEvents.NotifyTutorialPush("tc.garageAbility_tutorial");
                break;
            case "garageWeapon":
                TutorialEvents.NotifyTutorialPush("tc.garageWeapon_tutorial");
                break;
            case "premiumShopScreen":
                TutorialEvents.NotifyTutorialPush("tc.premiumShopScreen_tutorial");
                break;
            case "finishUpgradePopUp":
                TutorialEvents.NotifyTutorialPush("tc.finishUpgrade_tutorial");
                break;
            case "premiumRepairPopUp":
                TutorialEvents.NotifyTutorialPush("tc.premiumRepair_tutorial");
                break;
            case "taskCompletedPopUp":
                TutorialEvents.NotifyTutorialPush("tc.taskCompleted_hack");
                break;
            case "missionWelcome":
                TutorialEvents.NotifyTutorialPush("tc.missionWelcome_hack");
                break;
            case "playerName":
                TutorialEvents.NotifyTutorialPush("tc.playerName_tutorial");
                break;
            case "confirmCollect":
                TutorialEvents.NotifyTutorialPush("tc.confirmCollect_tutorial");
                break;
            case "missingResourcesPopUp":
                TutorialEvents.NotifyTutorialPush("tc.missingResourcesPopUp_tutorial");
                break;
            case "productionMissingResourcesPopUp":
                TutorialEvents.NotifyTutorialPush("tc.productionMissingResourcesPopUp_tutorial");
                break;
            default:
                break;
        }

        // The layout is stored last, so the pop above still sees the layout being left.
        m_previousLayout = layout;
    }

    void OnDisable()
    {
        // Unsubscribing here stops the static events from calling into a disabled or destroyed
        // instance.
        UIShowHide.OnLayoutChangedDelegate -= new UIShowHide.ShowLayoutDelegate(HandleOnLayoutChangedDelegate);
        UIMapEvents.OnArriveAtNode -= OnArriveAtNode;
    }

    // Create the tutorial conditions here
    public void Init()
    {
        // Containers are built only when GameApplication exists and TutorialInEditor is set.
        // Otherwise none of the containers below are registered, and the layout push and pop
        // notifications name containers this class never created.
        if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.TutorialInEditor)
        {
            CreateFirstTutorial();
        }
    }

    /// <summary>
    /// The node ID set by SetPVPNode and read by PVPBubble; while it is null or empty, the PVP
    /// bubble is not shown.
    /// </summary>
    private string m_pvpNode;

    /// <summary>
    /// Builds all tutorial containers in one pass. Within a container, items are added in order,
    /// and a bool added with tc.Add carries a gate value computed right now. Each group of steps
    /// ends with Fallthrough, and End closes the container. The local tc is reassigned for each new
    /// container. Groups the player has already passed, judged by level and by the vehicle and
    /// driver flags, are then reported with NotifyTutorialCompleted.
    /// </summary>
    void CreateFirstTutorial()
    {
        // The intro is a bare item, seven Ken Burns slides, then EndIntro. Each slide passes a
        // sprite path, a text key and a duration, which KenBurnsPopup reads as Params[0], [1] and
        // [2]; for mt.intro1 these are storyboard_00, tr.storyboard_missing and 4.0f.
        TutorialContainer tc = new TutorialContainer("tc.intro");
        tc.Add(new TutorialItem("mt.intro"));
        // Create a series of ken burned textures to fade in and out with text
        // under it.
        tc.Add(new TutorialItem("mt.intro0", KenBurnsPopup,
            UIPaths.MAP_INTRO_SPRITES + "storyboard_black",
            "tr.storyboard_missing",
            1.0f));
        tc.Add(new TutorialItem("mt.intro1", KenBurnsPopup,
            UIPaths.MAP_INTRO_SPRITES + "storyboard_00",
            "tr.storyboard_missing",
            4.0f));
        tc.Add(new TutorialItem("mt.intro2", KenBurnsPopup,
            UIPaths.MAP_INTRO_SPRITES + "storyboard_01",
            "tr.storyboard_01",
            4.0f));
        tc.Add(new TutorialItem("mt.intro3", KenBurnsPopup,
            UIPaths.MAP_INTRO_SPRITES + "storyboard_02",
            "tr.storyboard_02",
            4.0f));
        tc.Add(new TutorialItem("mt.intro4", KenBurnsPopup,
            UIPaths.MAP_INTRO_SPRITES + "storyboard_03",
            "tr.storyboard_03",
            4.0f));
        tc.Add(new TutorialItem("mt.intro5", KenBurnsPopup,
            UIPaths.MAP_INTRO_SPRITES + "storyboard_04",
            "tr.storyboard_04",
            4.0f));
        tc.Add(new TutorialItem("mt.intro6", KenBurnsPopup,
            UIPaths.MAP_INTRO_SPRITES + "storyboard_05",
            "tr.storyboard_05",
            4.0f));

        // Pop it and let it recycle if not complete
        tc.Add(new TutorialItem("mt.intro_end", EndIntro, "tc.intro"));

        // The first welcome tutorial
        tc = new TutorialContainer("tc.map_tutorial");
        // The first fight group. Its bare item ID is the one NotifyTutorialCompleted names below
        // for players past level 2, so the two strings must stay identical. The delay item passes
        // SharedTutorial's TutorialDelay with 1.5f as its parameter.
        tc.Add(new TutorialItem("mt.tk_tutorial_staticFight"));
        tc.Add(new TutorialItem("mt.tk_tutorial_staticFight.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 1.5f));

        // A gate evaluated now: true only at level 1 or below (FirstFightsLevel). It is not
        // re-read if the level rises before the step runs.
        tc.Add(StateData.Inst.Level <= FirstFightsLevel);

        // The parameters are a text key and a UI ID. InitGUIBubble resolves Params[1], here
        // mb.enemy/0; if that UI element is not found, it shows nothing and returns false.
        tc.Add(new TutorialItem("mt.tk_tutorial_staticFight.start", PersistentGUIBubble, "tr.map_tutorial.map.first_enemy", "mb.enemy/0"));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.tk_tutorial_reconFight"));
        tc.Add(new TutorialItem("mt.tk_tutorial_reconFight.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= FirstFightsLevel);

        // The finger parameters are mode, hand and target node. Finger draws from the convoy's
        // current position to Node106, and OnArriveAtNode completes this item and mt.move when the
        // convoy reaches that node.
        tc.Add(new TutorialItem("mt.finger0", Finger, TutorialFinger.FingerMode.Draw, TutorialFinger.FingerType.Left, "Node106"));
        tc.Fallthrough();

        tc.Add(StateData.Inst.Level <= FirstFightsLevel);

        // Gui explaining that we need to move the convoy and see the first fight
        tc.Add(new TutorialItem("mt.move", PersistentConvoyBubble, "tr.map_tutorial.map.move", TutAlign.Right));
        tc.Add(new TutorialItem("mt.move.delay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 1.5f));

        tc.Add(StateData.Inst.Level <= FirstFightsLevel);

        tc.Add(new TutorialItem("mt.arrive", PersistentGUIBubble, "tr.map_tutorial.map.second_enemy", "mb.enemy/0"));
        tc.Fallthrough();

        // Let them fight the second battle.
        tc.Add(new TutorialItem("mt.tk_tutorial_abilityFight"));
        tc.Add(new TutorialItem("mt.tk_tutorial_abilityFight.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= FirstFightsLevel);

        // Same pattern as mt.finger0, aimed at Node107; arriving there completes mt.finger1 in
        // OnArriveAtNode.
        tc.Add(new TutorialItem("mt.finger1", Finger, TutorialFinger.FingerMode.Draw, TutorialFinger.FingerType.Left, "Node107"));
        tc.Fallthrough();

        // Third fight
        tc.Add(new TutorialItem("mt.third.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= FirstFightsLevel);

        // Right unboxes to 1 in PersistentHostedBubbleHelper, which places the bubble on the
        // convoy with pivot (-0.3, 0.55).
        tc.Add(new TutorialItem("mt.third", PersistentConvoyBubble, "tr.map_tutorial.map.third_enemy", TutAlign.Right));
        tc.Fallthrough();

        // Unlocked a new unknown node
        tc.Add(new TutorialItem("mt.unlock_node.Shelter9"));
        tc.Add(new TutorialItem("mt.unlock_node.Shelter9.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        // The shelter and city groups are gated on SellCowInCityLevel, so they stay open through
        // level 2 and are marked completed by the Level > 2 block below.
        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.gotoshelter", PersistentConvoyBubble,
            "tr.map_tutorial.map.shelter", TutAlign.Right));
        tc.Fallthrough();

        // First shelter found.
        tc.Add(new TutorialItem("mt.first_shelter"));
        tc.Add(new TutorialItem("mt.first_shelter_open.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.first_shelter_open", PersistentGUIBubble,
            "tr.map_tutorial.map.shelter.open", "mb.shelter/0"));
        tc.Fallthrough();

        // OnArriveAtNode also completes this group on reaching ct_center, whether or not the
        // player carries cows.
        tc.Add(new TutorialItem("mt.collect_shelter_popup"));
        tc.Add(new TutorialItem("mt.collect_shelter_popup.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.collect_shelter_popup.1", PersistentConvoyBubble,
            "tr.map_tutorial.map.city", TutAlign.Left));
        tc.Fallthrough();

        // First city found
        tc.Add(new TutorialItem("mt.arrive.ct_center"));
        // The bare ID mt.arrive.ct_center matches the string OnArriveAtNode builds from
        // "mt.arrive." plus the node name. OnArriveAtNode sends that trigger only when the
        // inventory holds at least one cow.
        tc.Add(new TutorialItem("mt.arrive.ct_center.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.arrive.ct_center.1", PersistentGUIBubble,
            "tr.map_tutorial.map.center", "mb.city/0"));
        tc.Fallthrough();
        
        // Second vehicle tutorials
        bool vehicleExists = DoesPlayerHaveVehicle(SecondVehicleBaseID) || StateData.Inst.Level > SecondVehicleLevel;
        // These flags are read again by the camp, garage and workshop containers below, so all of
        // them reflect garage and convoy state at build time. Example: at level 3 with a loader
        // but no driver, vehicleExists is true and equipExists is false, so the build step is
        // marked done while the equip step can still show.
        bool equipExists = DoesVehicleHaveDriver(SecondVehicleBaseID) || StateData.Inst.Level > SecondVehicleLevel;

        tc.Add(new TutorialItem("mt.build_second_vehicle"));
        tc.Add(new TutorialItem("mt.tracker.build_second_vehicle", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Add(new TutorialItem("mt.build_second_vehicle.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        // With the !vehicleExists gate, the build bubble on mb.garage is offered only while the
        // loader is missing and the level is 3 or below.
        tc.Add(!vehicleExists);
        tc.Add(new TutorialItem("mt.build_second_vehicle.1", PersistentGUIBubble, "tr.map_tutorial.map.build", "mb.garage"));
        tc.Fallthrough();

        // The equip group; CompleteCollectVehicle tries to trigger this ID after a vehicle is
        // collected.
        tc.Add(new TutorialItem("mt.equip_second_vehicle"));
        tc.Add(new TutorialItem("mt.tracker.second_vehicle_built", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Add(new TutorialItem("mt.equip_second_vehicle.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(!equipExists);
        tc.Add(new TutorialItem("mt.equip_second_vehicle.1", PersistentGUIBubble, "tr.map_tutorial.map.change_vehicle", "mb.driver_1"));
        tc.Fallthrough();

        // Third vehicle tutorials
        bool thirdVehicleExists = DoesPlayerHaveVehicle(ThirdVehicleBaseID) || StateData.Inst.Level > ThirdVehicleLevel;
        // Same rule with ThirdVehicleLevel: above level 6, both third-vehicle flags are true
        // regardless of the garage.
        bool thirdEquipExists = DoesVehicleHaveDriver(ThirdVehicleBaseID) || StateData.Inst.Level > ThirdVehicleLevel;

        tc.Add(new TutorialItem("mt.build_third_vehicle"));
        // CompleteCollectVehicle checks IsTutorialCompleted on mt.tracker.build_third_vehicle
        // before trying the third-vehicle equip steps, so this tracker ID must stay exactly as
        // written.
        tc.Add(new TutorialItem("mt.tracker.build_third_vehicle", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Add(new TutorialItem("mt.build_third_vehicle.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(!thirdVehicleExists);
        tc.Add(new TutorialItem("mt.build_third_vehicle.1", PersistentGUIBubble, "tr.map_tutorial.map.build_third", "mb.garage"));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.equip_third_vehicle"));
        tc.Add(new TutorialItem("mt.tracker.equip_third_vehicle", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Add(new TutorialItem("mt.equip_third_vehicle.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(!thirdEquipExists);
        tc.Add(new TutorialItem("mt.equip_third_vehicle.1", PersistentGUIBubble, "tr.map_tutorial.map.change_third_vehicle", "mb.driver_2"));
        tc.Fallthrough();

        // Missions tutorials
        tc.Add(new TutorialItem("mt.missions_button"));
        tc.Add(new TutorialItem("mt.missions_button.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        // Uses the non-persistent GUIBubble, unlike the bubbles above, and is gated on level 5 or
        // below; above level 5 the group is reported completed.
        tc.Add(StateData.Inst.Level <= MissionsTutorialTriggerLevel);
        tc.Add(new TutorialItem("mt.missions_button.1", GUIBubble, "tr.map_tutorial.map.missions_button", "mb.missions"));
        tc.Fallthrough();

        // XP tutorials
        tc.Add(new TutorialItem("mt.xp_button"));
        tc.Add(new TutorialItem("mt.xp_button.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        // Compared with ConfigConsts.Inst.MinLevelPVP, read when the containers are built; the
        // group is reported completed once the level reaches that value.
        tc.Add(StateData.Inst.Level <= ConfigConsts.Inst.MinLevelPVP);
        tc.Add(new TutorialItem("mt.xp_button.1", GUIBubble, "tr.map_tutorial.map.xp_button", "mb.xp"));
        tc.Fallthrough();

        // PVP tutorials
        tc.Add(new TutorialItem("mt.pvp"));
        tc.Add(new TutorialItem("mt.pvp.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        // There is no level gate here. PVPBubble returns false unless SetPVPNode has supplied a
        // node that MapNodeManager can find.
        tc.Add(new TutorialItem("mt.pvp.1", PVPBubble, "tr.map_tutorial.map.pvp"));
        tc.Fallthrough();

        // Now set up tutorials already done by user if the fit the spec
        if (StateData.Inst.Level > 2)
        {
            // The literal 2 equals SellCowInCityLevel, so players at level 3 or above skip the
            // first fights, the shelter discovery and the first city arrival. The IDs here are the
            // bare first items of those groups and must match them exactly.
            TutorialEvents.NotifyTutorialCompleted("mt.tk_tutorial_staticFight");
            TutorialEvents.NotifyTutorialCompleted("mt.tk_tutorial_reconFight");
            TutorialEvents.NotifyTutorialCompleted("mt.tk_tutorial_abilityFight");
            TutorialEvents.NotifyTutorialCompleted("mt.unlock_node.Shelter9");
            TutorialEvents.NotifyTutorialCompleted("mt.first_shelter");
            TutorialEvents.NotifyTutorialCompleted("mt.collect_shelter_popup");
            TutorialEvents.NotifyTutorialCompleted("mt.arrive.ct_center");
        }

        // Each vehicle or driver flag completes its matching build or equip group; at level 7 or
        // above, all four are completed whatever the garage holds.
        if (vehicleExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.build_second_vehicle");
        }

        if (thirdVehicleExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.build_third_vehicle");
        }

        if (equipExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.equip_second_vehicle");
        }

        if (thirdEquipExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.equip_third_vehicle");
        }

        if (StateData.Inst.Level > MissionsTutorialTriggerLevel)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.missions_button");
        }

        if (StateData.Inst.Level >= ConfigConsts.Inst.MinLevelPVP)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.xp_button");
        }

        // The story popups pass the same key as header and body to GUIPopup, which forwards both
        // to UITutorialMsgPopup.ShowMessage.
        tc.Add(new TutorialItem("mt.story_sam.start"));
        tc.Add(new TutorialItem("mt.story_sam.sam", GUIPopup, "tr.story.sam.reveal_sam", "tr.story.sam.reveal_sam"));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.story_sam2.start"));
        tc.Add(new TutorialItem("mt.story_sam2.lady", GUIPopup, "tr.story.lady.reveal_sam", "tr.story.lady.reveal_sam"));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.story_dj.start"));
        tc.Add(new TutorialItem("mt.story_dj.sam", GUIPopup, "tr.story.dj.reveal_dj", "tr.story.dj.reveal_dj"));
        tc.Fallthrough();

        tc.End();

        tc = new TutorialContainer("tc.camp_dummy_tutorial");
        tc.End();

        // Second vehicle tutorial
        tc = new TutorialContainer("tc.camp_tutorial");

        // The camp copy of the second-vehicle equip steps, gated on the same equipExists flag
        // computed above; CompleteCollectVehicle tries mt.camp_equip_vehicle by this ID.
        tc.Add(new TutorialItem("mt.camp_equip_vehicle"));
        tc.Add(new TutorialItem("mt.tracker.camp_equip_vehicle", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Add(new TutorialItem("mt.camp_equip_vehicle.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(!equipExists);
        tc.Add(new TutorialItem("mt.camp_equip_vehicle.1", PersistentGUIBubble, "tr.map_tutorial.map.equip_vehicle", "mb.camp_vehicle"));
        tc.Add(new TutorialItem("mt.tracker.camp_equip_vehicle.done", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.camp_equip_vehicle.back"));
        tc.Add(new TutorialItem("mt.camp_equip_vehicle.back.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(!equipExists);
        tc.Add(new TutorialItem("mt.camp_equip_vehicle.back.1", PersistentGUIBubble, "tr.map_tutorial.map.camp_back", "mb.camp_back"));
        tc.Fallthrough();

        // Third vehicle tutorials
        tc.Add(new TutorialItem("mt.camp_equip_third_vehicle"));
        tc.Add(new TutorialItem("mt.tracker.camp_equip_third_vehicle", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Add(new TutorialItem("mt.camp_equip_third_vehicle.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(!thirdEquipExists);
        tc.Add(new TutorialItem("mt.camp_equip_third_vehicle.1", PersistentGUIBubble, "tr.map_tutorial.map.equip_third_vehicle", "mb.camp_vehicle"));
        tc.Add(new TutorialItem("mt.tracker.camp_equip_third_vehicle.done", SingletonMono<SharedTutorial>.Instance.TutorialTracker));
        tc.Fallthrough();
        tc.End();

        // Both camp groups for the second vehicle are completed together, since they share the
        // equipExists gate.
        if (equipExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.camp_equip_vehicle");
            TutorialEvents.NotifyTutorialCompleted("mt.camp_equip_vehicle.back");
        }

        if (thirdEquipExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.camp_equip_third_vehicle");
        }

        // The repair group has no gate and receives no completion notice here.
        tc = new TutorialContainer("tc.camp_repair_tutorial");

        tc.Add(new TutorialItem("mt.camp_repair_vehicle"));
        tc.Add(new TutorialItem("mt.camp_repair_vehicle.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(new TutorialItem("mt.camp_repair_vehicle.1", PersistentGUIBubble, "tr.map_tutorial.map.repair_vehicle", "mb.camp_repair"));
        tc.Fallthrough();

        tc.End();
        
        // These Tutorials are done in Unity
        tc = new TutorialContainer("tc.leadearboard_tutorial");
        tc.End();

        // In the city container, the welcome popup and the sell bubble are each gated on level 2
        // or below; the ambush and fight groups that follow have no gate.
        tc = new TutorialContainer("tc.city_tutorial");
        tc.Add(new TutorialItem("mt.city.start"));
        tc.Add(new TutorialItem("mt.city.wait", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.city.welcome", GUIPopup, "tr.city_tutorial.welcome_header", "tr.city_tutorial.welcome"));
        tc.Add(new TutorialItem("mt.city.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.city.sell", PersistentGUIBubble, "tr.city_tutorial.sell", "mb.city_sell/0"));
        tc.Fallthrough();

        // Combine cities and ambush tutorials into one string
        tc.Add(new TutorialItem("mt.ambush.start"));
        tc.Add(new TutorialItem("mt.ambush.wait", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(new TutorialItem("mt.ambush.welcome", GUIPopup, "tr.ambush_tutorial.intro_header", "tr.ambush_tutorial.intro"));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.fight.start"));
        // GUI bubbles read only Params[1], the UI ID, so the empty first parameter here is never
        // used by this class.
        tc.Add(new TutorialItem("mt.fight.fight", PersistentGUIBubble, string.Empty, "mb.fight"));
        tc.End();

        // Only the first city group's bare ID is completed for players past level 2; the ambush
        // and fight groups are left as they are.
        if (StateData.Inst.Level > SellCowInCityLevel)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.city.start");
        }

        // Shelter tutorial
        tc = new TutorialContainer("tc.shelter_tutorial");
        // Unlike the other blocks, the completion below names the whole container ID,
        // tc.shelter_tutorial, rather than its first item.
        tc.Add(new TutorialItem("mt.shelter.start"));

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.shelter.welcome", GUIPopup, "tr.shelter_tutorial.welcome_header", "tr.shelter_tutorial.welcome"));

        tc.Add(new TutorialItem("mt.shelter.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.shelter.build", PersistentGUIBubble, string.Empty, "mb.production_build"));
        tc.Fallthrough();

        tc.Add(StateData.Inst.Level <= SellCowInCityLevel);

        tc.Add(new TutorialItem("mt.shelter.collect", PersistentGUIBubble, string.Empty, "mb.shelter_collect"));
        tc.End();

        if (StateData.Inst.Level > SellCowInCityLevel)
        {
            TutorialEvents.NotifyTutorialCompleted("tc.shelter_tutorial");
        }


        // Factory/Mines tutorial
        tc = new TutorialContainer("tc.factory_tutorial");
        // The factory and mine containers are registered empty; only tc.factory_tutorial is marked
        // completed, and only above FirstFactoryLevel (5).
        tc.End();
        tc = new TutorialContainer("tc.mine_tutorial");
        tc.End();

        // Fixes for those who have already finished below the tutorial levels
        if (StateData.Inst.Level > FirstFactoryLevel)
        {
            TutorialEvents.NotifyTutorialCompleted("tc.factory_tutorial");
        }



        // Workshop/Garage tutorials
        tc = new TutorialContainer("tc.garage_tutorial");
        // The garage container uses the equip flags, not the build flags, so the vehicle-choice
        // bubbles remain while a vehicle lacks a driver. Both bubbles use the same text key and
        // differ only in the UI ID suffix, /1 or /2.
        tc.Add(new TutorialItem("mt.garage.start"));

        tc.Add(!equipExists);
        tc.Add(new TutorialItem("mt.garage.second_vehicle", PersistentGUIBubble, "tr.garage_tutorial.second_vehicle", "mb.garage_vehicle_choose/1"));
        tc.Fallthrough();
        // mt.garage.third_vehicle is the bare ID completed below when thirdEquipExists is true.
        tc.Add(new TutorialItem("mt.garage.third_vehicle"));

        tc.Add(!thirdEquipExists);
        tc.Add(new TutorialItem("mt.garage.third_vehicle.1", PersistentGUIBubble, "tr.garage_tutorial.second_vehicle",
            "mb.garage_vehicle_choose/2"));
        tc.Fallthrough();

        tc.End();

        if (equipExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.garage.second_vehicle");
        }

        if (thirdEquipExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.garage.third_vehicle");
        }

        // Workshop tutorial
        tc = new TutorialContainer("tc.workshop_tutorial");
        // In the workshop container, the three second-vehicle steps are each gated on
        // !vehicleExists, and the third-vehicle build and back steps on !thirdVehicleExists.
        // CompleteCollectVehicle also tries mt.workshop.back.
        tc.Add(new TutorialItem("mt.workshop.start"));

        tc.Add(!vehicleExists);
        tc.Add(new TutorialItem("mt.workshop.welcome", GUIPopup, "tr.garage_tutorial.welcome_header", "tr.garage_tutorial.welcome"));

        tc.Add(!vehicleExists);
        tc.Add(new TutorialItem("mt.workshop.build", PersistentGUIBubble, string.Empty, "mb.workshop_build/1"));

        tc.Add(!vehicleExists);
        tc.Add(new TutorialItem("mt.workshop.build_confirm", PersistentGUIBubble, string.Empty, "mb.workshop_build_confirm/1"));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.workshop.third.start"));

        tc.Add(!thirdVehicleExists);
        tc.Add(new TutorialItem("mt.workshop.third.build", PersistentGUIBubble, string.Empty, "mb.workshop_build/2"));

        tc.Add(!thirdVehicleExists);
        tc.Add(new TutorialItem("mt.workshop.third.build_confirm", PersistentGUIBubble, string.Empty, "mb.workshop_build_confirm/2"));
        tc.Fallthrough();

        tc.Add(new TutorialItem("mt.workshop.back"));
        tc.Add(new TutorialItem("mt.workshop.back.startdelay", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));

        tc.Add(!thirdVehicleExists);
        tc.Add(new TutorialItem("mt.workshop.back.1", PersistentGUIBubble, string.Empty, "mb.workshop_back"));
        tc.Fallthrough();

        // Tabs tutorial
        tc.Add(new TutorialItem("mt.workshop.tabs.start"));
        // The tabs tracker and gate use WorkshopTabsTutorialTriggerLevel (7); above that level the
        // group is completed.
        tc.Add(new TutorialItem("mt.tracker.tabs", SingletonMono<SharedTutorial>.Instance.TutorialTracker));

        tc.Add(StateData.Inst.Level <= WorkshopTabsTutorialTriggerLevel);

        tc.Add(new TutorialItem("mt.workshop.tabs.tab", PersistentGUIBubble, "tr.garage_tutorial.tab", "mb.workshop_tab_armored"));
        tc.Fallthrough();

        tc.End();

        // Completion follows the build flags: owning the loader skips the second-vehicle steps,
        // and owning the rig skips the third-vehicle and back steps.
        if (vehicleExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.workshop.start");
        }

        if (thirdVehicleExists)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.workshop.third.start");
            TutorialEvents.NotifyTutorialCompleted("mt.workshop.back");
        }

        if (StateData.Inst.Level > WorkshopTabsTutorialTriggerLevel)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.workshop.tabs.start");
        }


        // These Tutorials are done in Unity
        tc = new TutorialContainer("tc.workshop_helper_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.garageWeapon_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.garageAbility_tutorial");
        tc.End();

        // The resources container has no gate; HandleOnLayoutChangedDelegate pushes and pops it
        // for the "resources" layout.
        tc = new TutorialContainer("tc.resources_tutorial");
        tc.Add(new TutorialItem("mt.resources.start"));
        tc.Add(new TutorialItem("mt.resources.wait", SingletonMono<SharedTutorial>.Instance.TutorialDelay, 0.5f));
        tc.Add(new TutorialItem("mt.resources.welcome", GUIPopup, "tr.resources_tutorial.intro_header", "tr.resources_tutorial.intro"));
        tc.End();

        // These Tutorials are done in Unity
        tc = new TutorialContainer("tc.missions_tutorial");
        // These names match the IDs pushed and popped in HandleOnLayoutChangedDelegate; a layout
        // added there needs a container of the same name here.
        tc.End();
        tc = new TutorialContainer("tc.settings_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.battle_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.missionReward_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.levelUp_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.outOfFuel_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.buyMoreFuel_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.credits_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.playerInfo_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.ambush_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.driver_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.collect_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.premiumShopScreen_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.finishUpgrade_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.premiumRepair_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.taskCompleted_hack");
        tc.End();
        tc = new TutorialContainer("tc.missionWelcome_hack");
        tc.End();
        tc = new TutorialContainer("tc.playerName_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.confirmCollect_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.missingResourcesPopUp_tutorial");
        tc.End();
        tc = new TutorialContainer("tc.productionMissingResourcesPopUp_tutorial");
        tc.End();
    }

    /// <summary>
    /// Called with each node the convoy reaches. It tries the trigger mt.arrive.&lt;node&gt;,
    /// except that ct_center is tried only when the inventory holds cows, and then completes steps
    /// tied to specific nodes. Example: reaching Node106 tries mt.arrive.Node106 and completes
    /// mt.finger0 and mt.move; reaching ct_center with no cows tries nothing but still completes
    /// mt.collect_shelter_popup. node must not be null, since Equals is called on it.
    /// </summary>
    public void OnArriveAtNode(string node)
    {
        if (node.Equals("ct_center"))
        {
            if (StateInventory.Inst.GetAmount(UIPaths.ItemCows) > 0)
            {
                TutorialEvents.NotifyTutorialTryTrigger("mt.arrive." + node);
            }
        }
        else
        {
            TutorialEvents.NotifyTutorialTryTrigger("mt.arrive." + node);
        }

        if (node.Equals("Node106"))
        {
            TutorialEvents.NotifyTutorialCompleted("mt.finger0");
            TutorialEvents.NotifyTutorialCompleted("mt.move");
        }

        if (node.Equals("Node107"))
        {
            TutorialEvents.NotifyTutorialCompleted("mt.finger1");
        }

        if (node == "ct_center")
        { 
            TutorialEvents.NotifyTutorialCompleted("mt.collect_shelter_popup");
        }
    }

    /// <summary>
    /// A bubble attached to the convoy object. Params[1] must be an int, or an int-based enum such
    /// as TutAlign, because HostedBubbleHelper unboxes it as int.
    /// </summary>
    public bool ConvoyBubble(TutorialItem ti)
    {
        return HostedBubbleHelper(ti, SingletonMono<MapConvoy>.Instance.gameObject);
    }

    /// <summary>
    /// Used by the map tutorial with TutAlign values; the bubble is hosted on the MapConvoy
    /// singleton's GameObject.
    /// </summary>
    public bool PersistentConvoyBubble(TutorialItem ti)
    {
        return PersistentHostedBubbleHelper(ti, SingletonMono<MapConvoy>.Instance.gameObject);
    }

    /// <summary>
    /// Finds the map node whose ID equals Params[1] and places a persistent bubble at its world
    /// position with pivot (1.2, 1.0). Returns false when no node matches, in which case nothing is
    /// created and no callbacks are installed.
    /// </summary>
    public bool PersistentNodeBubble(TutorialItem ti)
    {
        MapNode node = SingletonMono<MapNodeManager>.Instance.AllNodes.Find(X => { return (X.ID == (string)ti.Params[1]); });
        if (node == null)
        {
            return false;
        }

        return PersistentPositionBubbleHelper(ti, node.gameObject.transform.position);
    }

    public void SetPVPNode(string node)
    {
        m_pvpNode = node;
    }

    /// <summary>
    /// Points the camera at the stored PVP node, then places a non-persistent bubble at its
    /// position with pivot (1.5, 0.4). Returns false if no node ID has been set or MapNodeManager
    /// finds no node for it.
    /// </summary>
    public bool PVPBubble(TutorialItem ti)
    {
        if (!string.IsNullOrEmpty(m_pvpNode))
        {
            MapNode pvpNode = SingletonMono<MapNodeManager>.Instance.FindNode(m_pvpNode);
            if (pvpNode == null)
            {
                return false;
            }

            SingletonMono<CameraManager>.Instance.PointCameraAt(pvpNode.gameObject.transform.position, 0.0f);

            return InitBubbleHelper(ti, null, pvpNode.gameObject.transform.position, new Vector2(1.5f, 0.4f), false);
        }
        return false;
    }

    /// <summary>
    /// Reads the side from Params[1]: 1 gives a pivot x of -0.3 and any other value gives 1.3, with
    /// y at 0.55. The host is passed and pos is zero, so InitBubbleHelper builds a hosted bubble.
    /// </summary>
    private bool HostedBubbleHelper(TutorialItem ti, GameObject host)
    {
        bool start = ((int)ti.Params[1] == 1);
        return InitBubbleHelper(ti, host, Vector3.zero, new Vector3(start ? -0.3f : 1.3f, 0.55f), true);
    }

    /// <summary>
    /// A world-position bubble with pivot (1.2, 0.0), not persistent.
    /// </summary>
    private bool PositionBubbleHelper(TutorialItem ti, Vector3 pos)
    {
        return InitBubbleHelper(ti, null, pos, new Vector2(1.2f, 0.0f), false);
    }

    /// <summary>
    /// Same pivot rule as HostedBubbleHelper, with persistent set to true.
    /// </summary>
    private bool PersistentHostedBubbleHelper(TutorialItem ti, GameObject host)
    {
        bool start = ((int)ti.Params[1] == 1);
        return InitBubbleHelper(ti, host, Vector3.zero, new Vector3(start ? -0.3f : 1.3f, 0.55f), true);
    }

    /// <summary>
    /// A world-position bubble with pivot (1.2, 1.0), persistent.
    /// </summary>
    private bool PersistentPositionBubbleHelper(TutorialItem ti, Vector3 pos)
    {
        return InitBubbleHelper(ti, null, pos, new Vector2(1.2f, 1.0f), true);
    }

    /// <summary>
    /// Shared builder for the convoy, node, position and PVP bubbles. It instantiates the bubble
    /// prefab and initializes it on the host, or at pos when there is no host, using text from
    /// LS.TryGet on Params[0] and the item ID. It then sets pivot and persistence, stores the
    /// object in CustomData, installs BubbleShow and BubbleDestroy, and returns true. The Vector3
    /// pivots from the hosted helpers convert implicitly to Vector2, dropping z.
    /// </summary>
    private bool InitBubbleHelper(TutorialItem ti, GameObject host, Vector3 pos, Vector2 pivot, bool persistent)
    {
        GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.TUTORIAL_PREFABS +
                UIPaths.PrefabTutorialBubble, Vector3.zero, Quaternion.identity);

        if (host != null)
        {
            go.GetComponent<TutorialBubble>().InitHostedBubble(host, LS.TryGet((string)ti.Params[0]), ti.ID);
        }
        else
        {
            go.GetComponent<TutorialBubble>().InitWorldposBubble(pos, LS.TryGet((string)ti.Params[0]), ti.ID);
        }

        go.GetComponent<TutorialBubble>().SetPivotAndPersistent(pivot, persistent);

        // CustomData links the item to this bubble so that BubbleShow and BubbleDestroy can reach
        // it later.
        ti.CustomData = go;
        ti.ShowDelegate = BubbleShow;
        ti.DestroyDelegate = BubbleDestroy;
        // Show yourself immediately on creation
        go.GetComponent<TutorialBubble>().Show(true, false);

        return true;
    }

    /// <summary>
    /// Reactivates the object before showing so an inactive bubble can appear again. Hiding leaves
    /// it active and only calls Show(false, ...), leaving the hide to TutorialBubble.
    /// </summary>
    public void BubbleShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            if (show)
            {
                go.SetActive(true);
            }
            go.GetComponent<TutorialBubble>().Show(show, hideImmediately);
        }
    }

    /// <summary>
    /// With destroyImmediately, the GameObject is removed at once; otherwise TutorialBubble.Destroy
    /// is called on the component. CustomData is not cleared here.
    /// </summary>
    public void BubbleDestroy(TutorialItem ti, bool destroyImmediately)
    {
        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            if (destroyImmediately)
            {
                Destroy(go);
            }
            else
            {
                go.GetComponent<TutorialBubble>().Destroy();
            }
        }
    }

    /// <summary>
    /// GUI bubbles highlight the UI element named by Params[1]; GUIBubble and PersistentGUIBubble
    /// differ only in the show callback they install.
    /// </summary>
    public bool GUIBubble(TutorialItem ti)
    {
        return InitGUIBubble(ti, false);
    }

    public bool PersistentGUIBubble(TutorialItem ti)
    {
        return InitGUIBubble(ti, true);
    }

    /// <summary>
    /// Installs the show and destroy callbacks before resolving the UI element, so they stay
    /// installed even when this returns false. If SetUIID finds the element named by Params[1], the
    /// bubble is created and shown at once through GUIBubbleShowHelper, and the element's highlight
    /// is turned on. For mt.city.sell, the element is mb.city_sell/0.
    /// </summary>
    public bool InitGUIBubble(TutorialItem ti, bool persistent)
    {
        if (persistent)
        {
            ti.ShowDelegate = GUIBubbleShowPersistent;
        }
        else
        {
            ti.ShowDelegate = GUIBubbleShow;
        }

        ti.DestroyDelegate = GUIBubbleDestroy;

        ti.SetUIID((string)ti.Params[1]);
        if (ti.UIID != null)
        {
            GUIBubbleShowHelper(ti, true, false, persistent);
            ti.UIID.uiTutorialID.ShowHighlight(true);
            return true;
        }
        return false;
    }

    public void GUIBubbleShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        GUIBubbleShowHelper(ti, show, hideImmediately, false);
    }

    public void GUIBubbleShowPersistent(TutorialItem ti, bool show, bool hideImmediately)
    {
        GUIBubbleShowHelper(ti, show, hideImmediately, true);
    }

    /// <summary>
    /// Resolves the UI element again on every call, so a bubble whose target was missing at first
    /// can be created once the element exists. A bubble is created only when showing, when none
    /// exists yet and when the element is found; hiding with no bubble only turns the highlight
    /// off. After creation, the block below also runs, activating the bubble and calling Show with
    /// the requested flags.
    /// </summary>
    public void GUIBubbleShowHelper(TutorialItem ti, bool show, bool hideImmediately, bool persistent)
    {
        GameObject go = (GameObject)ti.CustomData;
        ti.SetUIID((string)ti.Params[1]);
        if (ti.UIID != null)
        {
            // Make sure the highlight finger is on
            ti.UIID.uiTutorialID.ShowHighlight(show);
        }
        if (show && go == null && ti.UIID != null)
        {
            go = Utilities.InstantiateDynamicAsset(UIPaths.TUTORIAL_PREFABS +
                UIPaths.PrefabTutorialBubble, Vector3.zero, Quaternion.identity);
            go.GetComponent<TutorialBubble>().InitGUIBubble(ti, ti.UIID);
            go.GetComponent<TutorialBubble>().SetPersistent(persistent);
            ti.CustomData = go;
            // Show yourself immediately on creation
            go.GetComponent<TutorialBubble>().Show(true, hideImmediately);
        }
        if (go != null)
        {
            if (show)
            {
                go.SetActive(true);
            }
            go.GetComponent<TutorialBubble>().Show(show, hideImmediately);
        }
    }

    /// <summary>
    /// Turns off the highlight, then removes the bubble either immediately or through
    /// TutorialBubble.Destroy. Both callbacks are then cleared, so the item no longer refers to
    /// these methods.
    /// </summary>
    public void GUIBubbleDestroy(TutorialItem ti, bool destroyImmediately)
    {
        if (ti.UIID != null)
        {
            ti.UIID.uiTutorialID.ShowHighlight(false);
        }

        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            if (destroyImmediately)
            {
                Destroy(go);
            }
            else
            {
                go.GetComponent<TutorialBubble>().Destroy();
            }
        }
        ti.ShowDelegate = null;
        ti.DestroyDelegate = null;
    }

    /// <summary>
    /// Creates the popup under m_tutorialUIContainer and passes it the item along with the sprite
    /// path, text key and duration from Params[0], [1] and [2]. Both callbacks are cleared, so this
    /// class does no show or destroy handling for the item; the popup receives the item itself.
    /// Returns true even when the prefab lacks UIKenBurnsPopup.
    /// </summary>
    public bool KenBurnsPopup(TutorialItem ti)
    {
        GameObject go = Utilities.InstantiateUIAsset(UIPaths.MAP_PREFAB_UI +
            UIPaths.PrefabUIKenBurnsPopup, m_tutorialUIContainer, true);
        UIKenBurnsPopup kp = go.GetComponent<UIKenBurnsPopup>();
        if (kp != null)
        {
            kp.Init(ti, (string)ti.Params[0], (string)ti.Params[1], (float)ti.Params[2]);
        }
        ti.ShowDelegate = null;
        ti.DestroyDelegate = null;
        return true;
    }

    /// <summary>
    /// Invoke finds PopIntroTutorial by name, so renaming that method silently stops the intro pop.
    /// When the convoy is at Node30 and the player is level 1, it stops asset bundle caching, fades
    /// all playing audio with 0.8f, and starts a battle against the first enemy point of interest
    /// at that node. In every case, the item is then added to the TutorialManager wait list with
    /// 0.0f, and the method returns true.
    /// </summary>
    public bool EndIntro(TutorialItem ti)
    {
        // Add a delay so that we don't have a tutorial pop up before the
        // convoy screen and the start fight screen tutorial pop up back to back
        Invoke("PopIntroTutorial", 0.2f);
        ti.ShowDelegate = null;
        ti.DestroyDelegate = null;

        if (StateConvoy.Inst.CurrentNode.Equals("Node30") &&
            StateData.Inst.Level == 1)
        {
            StatePOI poi = StatePointsOfInterest.Inst.FindFirstEnemy(StateConvoy.Inst.CurrentNode);
            if (poi != null)
            {
                SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.StopCaching();
                SingletonMonoPersistent<AudioController>.Instance.FadeAllPlaying(0.8f);
                GameStartBattleCommand.DoIt(poi.UID, false);
            }
        }
        SingletonMono<TutorialManager>.Instance.AddToWaitList(ti, 0.0f);
        return true;
    }

    private void PopIntroTutorial()
    {
        TutorialEvents.NotifyTutorialPop("tc.intro");
    }

    /// <summary>
    /// Shows the shared UITutorialMsgPopup with header key Params[0] and body key Params[1], stores
    /// the popup's GameObject in CustomData, and installs GUIPopupShow. DestroyDelegate stays null,
    /// so this item never destroys the shared popup object.
    /// </summary>
    public bool GUIPopup(TutorialItem ti)
    {
        SingletonMono<UITutorialMsgPopup>.Instance.ShowMessage(ti, (string)ti.Params[0], (string)ti.Params[1]);
        ti.CustomData = SingletonMono<UITutorialMsgPopup>.Instance.gameObject;
        ti.ShowDelegate = GUIPopupShow;
        ti.DestroyDelegate = null;
        return true;
    }

    /// <summary>
    /// Toggles the popup's active state in both directions; hideImmediately is not read.
    /// </summary>
    public void GUIPopupShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            go.SetActive(show);
        }
    }

    /// <summary>
    /// Instantiates the finger prefab. With at least three params and a node named by Params[2], it
    /// is parented to the UI container. Params[0] and Params[1] are unboxed as int and cast back to
    /// the finger enums, and only Draw mode is initialized, from the convoy position to the node.
    /// The object is stored and callbacks installed even when the node is missing or the mode is
    /// not Draw, and the method returns true.
    /// </summary>
    private bool Finger(TutorialItem ti)
    {
        GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.TUTORIAL_PREFABS +
                UIPaths.PrefabTutorialFinger, Vector3.zero, Quaternion.identity);

        if (go != null && ti.Params.Count >= 3)
        {
            MapNode node = SingletonMono<MapNodeManager>.Instance.FindNode((string)(ti.Params[2]));
            if (node != null)
            {
                // Set the parent while keeping the ui scale the same
                go.transform.SetParent(m_tutorialUIContainer, false);

                TutorialFinger.FingerMode fm = (TutorialFinger.FingerMode)((int)ti.Params[0]);
                if (fm == TutorialFinger.FingerMode.Draw)
                {
                    go.GetComponent<TutorialFinger>().
                        Init(fm, (TutorialFinger.FingerType)((int)ti.Params[1]),
                        SingletonMono<MapConvoy>.Instance.transform.position, node.transform.position);
                }
            }
        }
        ti.CustomData = go;
        ti.ShowDelegate = FingerShow;
        ti.DestroyDelegate = FingerDestroy;
        return true;
    }

    /// <summary>
    /// Shows or hides the finger purely by toggling its active state.
    /// </summary>
    public void FingerShow(TutorialItem ti, bool show, bool hideImmediately)
    {
        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            go.SetActive(show);
        }
    }

    /// <summary>
    /// Always destroys at once, whatever destroyImmediately says.
    /// </summary>
    public void FingerDestroy(TutorialItem ti, bool destroyImmediately)
    {
        GameObject go = (GameObject)ti.CustomData;
        if (go != null)
        {
            Destroy(go);
        }
    }

    /// <summary>
    /// Tries the second-vehicle equip steps on the map and in camp, plus the workshop back step.
    /// The third-vehicle equip steps are tried only after the mt.tracker.build_third_vehicle
    /// tracker has completed.
    /// </summary>
    public void CompleteCollectVehicle()
    {
        TutorialEvents.NotifyTutorialTryTrigger("mt.equip_second_vehicle");
        TutorialEvents.NotifyTutorialTryTrigger("mt.camp_equip_vehicle");
        TutorialEvents.NotifyTutorialTryTrigger("mt.workshop.back");

        if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.build_third_vehicle"))
        {
            TutorialEvents.NotifyTutorialTryTrigger("mt.equip_third_vehicle");
            TutorialEvents.NotifyTutorialTryTrigger("mt.camp_equip_third_vehicle");
        }
    }

    /// <summary>
    /// True when the garage holds any vehicle with this base ID.
    /// </summary>
    private bool DoesPlayerHaveVehicle(string vehicleID)
    {
        return (StateGarage.Inst.FindByBaseID(vehicleID) != null);
    }

    /// <summary>
    /// False when the garage has no vehicle with this base ID; otherwise asks the convoy whether a
    /// driver is assigned to that vehicle's ID.
    /// </summary>
    private bool DoesVehicleHaveDriver(string vehicleID)
    {
        StateVehicle vehicle = StateGarage.Inst.FindByBaseID(vehicleID);
        if (vehicle != null)
        {
            return (StateConvoy.Inst.GetDriverForVehicleUID(vehicle.ID) != null);
        }

        return false;
    }

}
