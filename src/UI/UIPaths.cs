/*
 * Central table of string names, grouped by field prefix: bare names for icons, items, materials,
 * particles, prefabs and child objects, plus Unity layer names and folder prefixes that end in a
 * slash. All fields are static readonly rather than const, so their values are set when the type
 * is initialized and read through the class at run time. The only behaviour is Verify, which
 * checks the lengths of three of the four string arrays.
 */
using System;
using UnityEngine;

[Serializable]
public static class UIPaths
{
    /// <summary>
    /// This is the only all-capitals bare name in the table, and no other entry shares its value.
    /// </summary>
    public static readonly string Missing = "MISSING";

    public static readonly string HelperHQ = "helper_hq";

    /// <summary>
    /// The seven map pop-up names share the map_pop_up_ prefix. IconRevenge is the PVP name with
    /// _revenge added, so a prefix match on IconPVP would also match it.
    /// </summary>
    public static readonly string IconPVE = "map_pop_up_enemy";
    public static readonly string IconPVP = "map_pop_up_pvp";
    public static readonly string IconRevenge = "map_pop_up_pvp_revenge";
    public static readonly string IconBoss = "map_pop_up_boss";
    public static readonly string IconAmbush = "map_pop_up_ambush";
    public static readonly string IconDefence = "map_pop_up_defence";
    public static readonly string IconTreasure = "map_pop_up_treasure";
    /// <summary>
    /// This value contains a {0} composite-format placeholder, so it has to be formatted before
    /// use; for example, string.Format with 2 gives ui_energy_flash_2_icon.
    /// </summary>
    public static readonly string IconEnergyFlash = "ui_energy_flash_{0}_icon";

    /// <summary>
    /// Checkbox states follow a suffix pattern: IconUncheckedHighlight is IconUnchecked with
    /// _highlight added, just as IconSelected further down is IconNotSelected with _hilight added.
    /// </summary>
    public static readonly string IconChecked = "checkbox_checked";
    public static readonly string IconUnchecked = "checkbox_unchecked";
    public static readonly string IconUncheckedHighlight = "checkbox_unchecked_highlight";
    public static readonly string IconFame = "ui_map_icon_fame";
    public static readonly string IconEmptyAbility = "ui_btn_use_empty";
    public static readonly string IconEmptyPortrait = "mnu_portrait_empty";
    /// <summary>
    /// This value ends in an underscore and is not a full name on its own. IconVehicleClassGeneric
    /// is exactly this prefix followed by generic, which shows the shape of a complete class icon
    /// name.
    /// </summary>
    public static readonly string IconVehicleClassBase = "hud_icon_class_";
    public static readonly string IconVehicleClassGeneric = "hud_icon_class_generic";
    /// <summary>
    /// This is also a prefix ending in an underscore, but unlike the vehicle class prefix it has no
    /// generic entry in this table.
    /// </summary>
    public static readonly string IconWeaponTypeBase = "ui_icon_weapontype_";
    public static readonly string IconNotSelected = "ui_mnu_popover_item";
    public static readonly string IconSelected = "ui_mnu_popover_item_hilight";
    public static readonly string IconEmpty = "ui_empty";
    /// <summary>
    /// The bad-health name is the good-health name with _broken added.
    /// </summary>
    public static readonly string IconVehicleLifeGood = "ui_icon_vehicle_health";
    public static readonly string IconVehicleLifeBad = "ui_icon_vehicle_health_broken";

    /// <summary>
    /// static readonly fixes only the array reference, so elements can still be assigned at run
    /// time. Verify does not check this three-entry array, so changing its size raises no
    /// assertion.
    /// </summary>
    public static readonly string[] ItemParts = new string[] { "rs_part_a", "rs_part_b", "rs_part_c" };
    /// <summary>
    /// The eight entries match the count Verify asserts: rs_prod_craft_1 through rs_prod_craft_7 at
    /// indices 0 to 6, then rs_part_pvp at index 7.
    /// </summary>
    public static readonly string[] ItemCraftingResource = new string[] { "rs_prod_craft_1", "rs_prod_craft_2", "rs_prod_craft_3", "rs_prod_craft_4",
            "rs_prod_craft_5", "rs_prod_craft_6", "rs_prod_craft_7", "rs_part_pvp" };
    /// <summary>
    /// Holds the same seven strings, in the same order, as the first seven entries of
    /// ItemCraftingResource, but as a separate array, so editing one leaves the other unchanged.
    /// </summary>
    public static readonly string[] ItemSpecialists = new string[] { "rs_prod_craft_1", "rs_prod_craft_2", "rs_prod_craft_3", "rs_prod_craft_4",
        "rs_prod_craft_5", "rs_prod_craft_6", "rs_prod_craft_7" };
    /// <summary>
    /// Trade names are numbered from 1, so index i holds rs_prod_trade_ followed by i+1; for
    /// example, index 0 is rs_prod_trade_1.
    /// </summary>
    public static readonly string[] ItemTrade = new string[] { "rs_prod_trade_1", "rs_prod_trade_2", "rs_prod_trade_3", "rs_prod_trade_4",
            "rs_prod_trade_5", "rs_prod_trade_6", "rs_prod_trade_7" };
    /// <summary>
    /// These item names are single plain words, unlike the rs_ prefixed names in the arrays above.
    /// </summary>
    public static readonly string ItemCoins = "coins";
    public static readonly string ItemXP = "xp";
    public static readonly string ItemFuel = "fuel";
    public static readonly string ItemPremium = "premium";
    /// <summary>
    /// Same string as ItemTrade[0], but held in its own field, so changing the array's first entry
    /// does not update it.
    /// </summary>
    public static readonly string ItemCows = "rs_prod_trade_1";

    /// <summary>
    /// Both driver names share the dr_ prefix.
    /// </summary>
    public static readonly string DriverTurret = "dr_turret";
    public static readonly string DriverHQ = "dr_hq";

    /// <summary>
    /// The five line materials share the combat_area_line_ prefix, and the area materials below
    /// drop the line_ part; for example, combat_area_line_heal pairs with combat_area_heal.
    /// </summary>
    public static readonly string MaterialCombatAreaLineYellow = "combat_area_line_yellow";
    public static readonly string MaterialCombatAreaLineHeal = "combat_area_line_heal";
    public static readonly string MaterialCombatAreaLineCamo = "combat_area_line_camo";
    public static readonly string MaterialCombatAreaLineCapture = "combat_area_line_capture";
    public static readonly string MaterialCombatAreaLineMinefield = "combat_area_line_minefield";

    public static readonly string MaterialCombatAreaEnergy = "combat_area_energy";
    public static readonly string MaterialCombatAreaHeal = "combat_area_heal";
    public static readonly string MaterialCombatAreaLookout = "combat_area_lookout";
    public static readonly string MaterialCombatAreaCapture = "combat_area_capture";
    public static readonly string MaterialVisibilityAreaNoWeapon = "visibility_area_noweapon";
    public static readonly string MaterialGenericOutline = "generic_outline";
    public static readonly string MaterialFriendlyHelper = "friendly_helper";
    public static readonly string MaterialVehicleShadow = "vehicle_shadow";
    public static readonly string MaterialFriendlyReticle = "friendly_reticle";

    /// <summary>
    /// Particle names keep their casing exactly as written, and some differ only in case from
    /// object names further down: Sparkles here, sparkles in ObjectSparkles.
    /// </summary>
    public static readonly string ParticlesSnowPuff = "SnowPuff";
    public static readonly string ParticlesMediumExplosion = "Mediumexplosion";
    public static readonly string ParticlesSmallerExplosion = "Smallerexplosion";
    public static readonly string ParticlesSparkles = "Sparkles";
    public static readonly string ParticlesRadioSilence = "RadioSilenceParticles";
    public static readonly string ParticlesSparking = "Sparking";
    public static readonly string ParticlesGasBurst = "GasBurst";
    public static readonly string ParticlesInstantFire = "InstantFire";
    public static readonly string ParticlesFire = "Fire";
    public static readonly string ParticlesSparks = "Sparks";
    public static readonly string ParticlesRocketExhaust = "RocketExhaust";
    public static readonly string ParticlesRammingHit = "RammingHitParticles";

    /// <summary>
    /// Prefab names carry no folder, and each folder prefix ends in a slash, so joining them needs
    /// no separator; for example, Prefabs/Combat/ followed by CombatPlane gives
    /// Prefabs/Combat/CombatPlane.
    /// </summary>
    public static readonly string PrefabCombatFriendlyIndicator = "CombatFriendlyIndicator";
    public static readonly string PrefabCombatEnemyIndicator = "CombatEnemyIndicator";
    public static readonly string PrefabCombatFriendlyBBIndicator = "CombatFriendlyBBIndicator";
    public static readonly string PrefabCombatEnemyBBIndicator = "CombatEnemyBBIndicator";
    /// <summary>
    /// The field name PrefabRouteIndicator lacks Combat, but its value CombatRouteIndicator follows
    /// the same pattern as its neighbours.
    /// </summary>
    public static readonly string PrefabCombatNewHealthbar = "CombatNewHealthbar";
    public static readonly string PrefabRouteIndicator = "CombatRouteIndicator";
    public static readonly string PrefabCombatAreaIcon = "CombatAreaIcon";
    public static readonly string PrefabCombatAIManager = "CombatAIManager";
    public static readonly string PrefabCombatAIMain = "CombatAIMain";
    public static readonly string PrefabCombatFOW = "CombatFOW";
    public static readonly string PrefabCombatWTIndicator = "CombatWTIndicator";
    public static readonly string PrefabCombatWeapon = "CombatWeapon";
    public static readonly string PrefabCombatIncoming = "CombatIncoming";
    public static readonly string PrefabCombatOutOfRange = "CombatOutOfRange";
    public static readonly string PrefabCombatPlane = "CombatPlane";
    public static readonly string PrefabCombatRCPlane = "CombatRCPlane";
    public static readonly string PrefabCombatASTarget = "CombatAirStrikeTarget";
    public static readonly string PrefabCombatPlaneBombs = "CombatPlaneBombs";
    public static readonly string PrefabCombatPlaneMolotovs = "CombatPlaneMolotovs";
    public static readonly string PrefabCombatUnitRange = "CombatUnitRange";
    public static readonly string PrefabCombatDamageArc = "CombatDamageArc";
    public static readonly string PrefabCombatDamageText = "CombatDamageText";

    public static readonly string PrefabCombatTargetLine = "CombatTargetLine";
    public static readonly string PrefabCombatTurretIndicatorEnemy = "CombatTurretIndicatorEnemy";
    public static readonly string PrefabCombatTurretIndicatorFriendly = "CombatTurretIndicatorFriendly";
    /// <summary>
    /// The two vehicle state prefabs put an underscore after VehicleState, unlike the unbroken
    /// names around them.
    /// </summary>
    public static readonly string PrefabVehicleStateSmoke = "VehicleState_Smoke";
    public static readonly string PrefabVehicleStateFire = "VehicleState_Fire";

    public static readonly string PrefabCombatUnitOutOfRange = "CombatUnitOutOfRange";
    public static readonly string PrefabCombatRewardItem = "CombatRewardItem";
    public static readonly string PrefabCombatAIDrive = "CombatAIDrive";
    public static readonly string PrefabCombatAIGroup = "CombatAIGroup";
    public static readonly string PrefabCombatFlyingEnergy = "CombatFlyingEnergy";
    public static readonly string PrefabCombatRouteLine2 = "CombatRouteLine2";
    public static readonly string PrefabCombatRouteLineEndPoint = "CombatRouteLineEndPoint";
    public static readonly string PrefabCombatEnemySpawner = "CombatEnemySpawner";
    public static readonly string PrefabCombatAbilityText = "CombatAbilityText";
    public static readonly string PrefabCombatArtilleryStrike = "CombatArtilleryStrike";
    public static readonly string PrefabCombatRPG = "CombatRPG";
    public static readonly string PrefabCombatGCLauncher = "CombatGCLauncher";
    public static readonly string PrefabCombatSMLauncher = "CombatSMLauncher";
    public static readonly string PrefabCombatMolotov = "CombatMolotov";
    public static readonly string PrefabCombatScatterMine = "CombatScatterMine";
    public static readonly string PrefabCombatTalk = "CombatTalk";
    public static readonly string PrefabCombatMine = "CombatMine";
    public static readonly string PrefabCombatRollingMine = "CombatRollingMine";

    /// <summary>
    /// This is the only Prefab entry whose value includes a folder, Prefabs/; every other Prefab
    /// name is bare.
    /// </summary>
    public static readonly string PrefabAssetBundleManager = "Prefabs/AssetBundleManager";
    public static readonly string PrefabMapFOW = "MapFOW";
    public static readonly string PrefabMapRouteLine = "MapRouteLine";
    public static readonly string PrefabMapRoad = "MapRoad";
    public static readonly string PrefabBigMapStorm = "BigMapStorm";
    public static readonly string PrefabUIFlyingCoins = "UIFlyingCoins";
    public static readonly string PrefabUIBlockedIndicator = "UIMapBlockedIndicator";
    public static readonly string PrefabUIBattleVehicle = "UIBattleVehicle";
    public static readonly string PrefabUIKenBurnsPopup = "UIKenBurnsPopup";
    public static readonly string PrefabUICampVehicleLevel = "UICampVehicleLevel";
    public static readonly string PrefabTutorialBubble = "TutorialBubble";
    public static readonly string PrefabTutorialFinger = "TutorialFinger";

    /// <summary>
    /// Object names mix snake_case and CamelCase and must be spelt exactly as written; for example,
    /// ObjectLight is Light while ObjectSparkles is lower case.
    /// </summary>
    public static readonly string ObjectBulletReflector = "bullet_reflector";
    public static readonly string ObjectGlare = "Glare";
    public static readonly string ObjectTrailer = "Trailer";
    public static readonly string ObjecHeadlight = "headlight";
    public static readonly string ObjectBrakelight = "brakelight";
    public static readonly string ObjectTurnlight = "turnlight";
    public static readonly string ObjectStrobelights = "strobelights";
    public static readonly string ObjectExhaustSmoke = "ExhaustSmoke";
    public static readonly string ObjectLED = "LED";
    public static readonly string ObjectLEDGlow = "LEDGlow";
    public static readonly string ObjectColliderTrailer = "ColliderTrailer";
    public static readonly string ObjectMapCostHelper = "map_cost_helper";
    public static readonly string ObjectMapParameters = "map_parameters";
    public static readonly string ObjectLocationTurret = "location_turret";
    public static readonly string ObjectVerticalPart = "vertical_part";
    public static readonly string ObjectTurretMuzzle = "turret_muzzle";
    public static readonly string ObjectRootTurret = "root_turret";
    public static readonly string ObjectLight = "Light";
    public static readonly string ObjectParticleTrail = "ParticleTrail";
    /// <summary>
    /// The electrogun entries mix prefixes: a particle_ placeholder, then projectile_electrogun_a_
    /// names for hit and glare.
    /// </summary>
    public static readonly string ObjectParticleEGPH = "particle_electrogun_placeholder";
    public static readonly string ObjectParticleEGHit = "projectile_electrogun_a_hit";
    public static readonly string ObjectParticleEGGlare = "projectile_electrogun_a_glare";
    public static readonly string ObjectSparkles = "sparkles";
    public static readonly string ObjectMissleJet = "particle_missile_jet_a";
    public static readonly string ObjectBombHatch = "bomb_hatch";
    public static readonly string ObjectTargetReticle = "TargetReticle";
    public static readonly string ObjectCenterOfMass = "CenterOfMass";
    public static readonly string ObjectTurretBarrel = "turret_barrel";
    /// <summary>
    /// The laser entries all start with projectile_laser_a_ and end in base, hit or glare, so the
    /// same suffixes as the electrogun's hit and glare apply.
    /// </summary>
    public static readonly string ObjectProjectileLaserABase = "projectile_laser_a_base";
    public static readonly string ObjectProjectileLaserAHit = "projectile_laser_a_hit";
    public static readonly string ObjectProjectileLaserAGlare = "projectile_laser_a_glare";
    /// <summary>
    /// The trailer wheel names are the plain wheel names with Trailer put in front, for example
    /// FrontWheel and TrailerFrontWheel.
    /// </summary>
    public static readonly string ObjectFrontWheel = "FrontWheel";
    public static readonly string ObjectRearWheel = "RearWheel";
    public static readonly string ObjectTrailerFrontWheel = "TrailerFrontWheel";
    public static readonly string ObjectTrailerRearWheel = "TrailerRearWheel";
    public static readonly string ObjectCampLocators = "Locators";
    public static readonly string ObjectTargetRing = "Ring";
    public static readonly string ObjectHealthbarFG = "FG";
    /// <summary>
    /// Container names come in plain and combined forms: Terrain, Structures and Decorations also
    /// appear joined as TerrainStructures and TerrainDecorations, and Breakables sits beside
    /// BreakableStructures.
    /// </summary>
    public static readonly string ObjectDecorations = "Decorations";
    public static readonly string ObjectTerrain = "Terrain";
    public static readonly string ObjectStructures = "Structures";
    public static readonly string ObjectEdges = "TerrainEdges";
    public static readonly string ObjectBreakables = "Breakables";
    public static readonly string ObjectTerrainStructures = "TerrainStructures";
    public static readonly string ObjectTerrainDecorations = "TerrainDecorations";
    public static readonly string ObjectBreakableStructures = "BreakableStructures";
    /// <summary>
    /// ObjectPlaceholders is ObjectPlaceholder with an s added; the two are distinct names.
    /// </summary>
    public static readonly string ObjectPlaceholder = "Placeholder";
    public static readonly string ObjectPlaceholders = "Placeholders";
    public static readonly string ObjectMarkers = "Markers";
    public static readonly string ObjectTacticalPoints = "TacticalPoints";
    public static readonly string ObjectMapTerrainCost = "map_terrain_cost";
    public static readonly string ObjectGameApplication = "GameApplication";
    public static readonly string ObjectMapGroup = "MapGroup";
    public static readonly string ObjectDynamicObjects = "DynamicObjects";

    /// <summary>
    /// All five unit icon values use the particle_ prefix, not an icon prefix.
    /// </summary>
    public static readonly string UnitIconEmp = "particle_emp";
    public static readonly string UnitIconGasBurst = "particle_gas_burst";
    public static readonly string UnitIconHeal = "particle_heal";
    public static readonly string UnitIconLife = "particle_life";
    public static readonly string UnitIconEnemyIndicator = "particle_enemy_indicator";

    /// <summary>
    /// Default and UI match Unity's built-in layer names. The other names resolve only if they are
    /// defined in the project's layer settings, and Unity's LayerMask.NameToLayer returns -1 for an
    /// undefined name.
    /// </summary>
    public static readonly string LayerBulletReflector = "BulletReflector";
    public static readonly string LayerMines = "Mines";
    public static readonly string LayerAmmo = "Ammo";
    public static readonly string LayerAmmoVehCollide = "AmmoVehCollide";
    public static readonly string LayerMapCollider = "MapCollider";
    public static readonly string LayerDefault = "Default";
    public static readonly string LayerBreakableStructure = "BreakableStructure";
    public static readonly string LayerVehicle = "Vehicle";
    public static readonly string LayerVehCollider = "VehCollider";
    /// <summary>
    /// LayerTerrain has the same value as ObjectTerrain, but as a separate field.
    /// </summary>
    public static readonly string LayerTerrain = "Terrain";
    public static readonly string LayerCombatArea = "CombatArea";
    public static readonly string LayerAltRender = "AltRender";
    public static readonly string LayerTerrainStructure = "TerrainStructure";
    public static readonly string LayerTerrainEdge = "TerrainEdge";
    public static readonly string LayerUI = "UI";
    public static readonly string LayerBunker = "Bunker";
    public static readonly string LayerCamp = "Camp";
    public static readonly string LayerTerrainDecoration = "TerrainDecoration";

    /// <summary>
    /// CampVehicle, CampBunker and CampCamp hold the same strings as LayerVehicle, LayerBunker and
    /// LayerCamp, but as separate fields, so editing one does not change its twin.
    /// </summary>
    public static readonly string CampVehicle = "Vehicle";
    public static readonly string CampBunker = "Bunker";
    public static readonly string CampCamp = "Camp";
    public static readonly string CampHQ = "HQ";

    public static readonly string SELECTED_ICONS = string.Empty;
    /// <summary>
    /// Folder prefixes nest: MAP_PREFAB_UI is MAP_PREFABS plus UI/, and the COMBAT_PREFAB_ weapons,
    /// particles, UI and drones folders each extend COMBAT_PREFABS.
    /// </summary>
    public static readonly string TUTORIAL_PREFABS = "Prefabs/Tutorial/";
    public static readonly string MAP_INTRO_SPRITES = "Sprites/Map/Intro/";
    public static readonly string MAP_UI_HEADERS = "Graphics/MapUI/Sprites/Headers/";
    public static readonly string MAP_UI_PORTRAITS = "Graphics/MapUI/Sprites/Portraits/";
    public static readonly string MAP_UI_PANELS = "Graphics/MapUI/Sprites/Panels/";
    public static readonly string MAP_UI_INVENTORY = "Graphics/MapUI/Sprites/Inventory/";
    public static readonly string MAP_UI_UI = "Graphics/MapUI/Sprites/UI/";
    public static readonly string MAP_PREFABS = "Prefabs/Map/";
    public static readonly string MAP_PREFAB_UI = "Prefabs/Map/UI/";
    /// <summary>
    /// COMBAT_SELECTED_VEHICLE_ICONS is this folder with Selected/ added.
    /// </summary>
    public static readonly string COMBAT_VEHICLE_ICONS = "Graphics/CombatUI/Sprites/Vehicles/";
    public static readonly string COMBAT_SELECTED_VEHICLE_ICONS = "Graphics/CombatUI/Sprites/Vehicles/Selected/";
    public static readonly string COMBAT_INDICATOR_ICONS = "Graphics/CombatUI/Sprites/Indicators/";
    public static readonly string COMBAT_HUD_ICONS = "Graphics/CombatUI/Sprites/HUD/";
    public static readonly string COMBAT_UI_TEXTURES = "Textures/CombatUI/";
    /// <summary>
    /// COMBAT_UI_MATERIALS and COMBAT_MATERIALS are single-level folders, unlike the Graphics/ and
    /// Prefabs/ paths around them.
    /// </summary>
    public static readonly string COMBAT_UI_MATERIALS = "CombatUI/";
    public static readonly string COMBAT_MATERIALS = "Materials/";
    public static readonly string COMBAT_PREFABS = "Prefabs/Combat/";
    public static readonly string COMBAT_PREFAB_WEAPONS = "Prefabs/Combat/Weapons/";
    public static readonly string COMBAT_PREFAB_PARTICLES = "Prefabs/Combat/Particles/";
    public static readonly string COMBAT_PREFAB_UI = "Prefabs/Combat/UI/";
    public static readonly string COMBAT_PREFAB_DRONES = "Prefabs/Combat/Drones/";
    /// <summary>
    /// The BUNDLED_PREFAB_ turrets, maps, vehicles and structures folders sit under
    /// Prefabs/Combat/, the same root as COMBAT_PREFABS, and BUNDLED_CAMP_PREFABS sits under
    /// Prefabs/Map/, the root of MAP_PREFABS.
    /// </summary>
    public static readonly string BUNDLED_PREFAB_TURRETS = "Prefabs/Combat/Turrets/";
    public static readonly string BUNDLED_VEHICLE_MODELS = "Graphics/Vehicles/Models/";
    public static readonly string BUNDLED_STRUCTURE_MODELS = "Graphics/Structures/Models/";
    public static readonly string BUNDLED_DRONE_MODELS = "Graphics/Drones/Models/";
    public static readonly string BUNDLED_CAMP_PREFABS = "Prefabs/Map/Camps/";
    public static readonly string BUNDLED_PREFAB_MAPS = "Prefabs/Combat/Maps/";
    public static readonly string BUNDLED_PREFAB_VEHICLES = "Prefabs/Combat/Vehicles/";
    public static readonly string BUNDLED_PREFAB_STRUCTURES = "Prefabs/Combat/Structures/";

    /// <summary>
    /// Checks array sizes only. It reads none of the strings and skips ItemParts, so a wrong name
    /// in an array of the right size passes.
    /// </summary>
    public static void Verify()
    {
        // The expected counts of 8, 7 and 7 are hard-coded, so changing an array's length means
        // updating the matching number here.
        DebugUtils.Assert(UIPaths.ItemCraftingResource.Length == 8, "number of crafting resource ids");
        DebugUtils.Assert(UIPaths.ItemSpecialists.Length == 7, "number of specialists");
        DebugUtils.Assert(UIPaths.ItemTrade.Length == 7, "number of trading resources");
    }
}
