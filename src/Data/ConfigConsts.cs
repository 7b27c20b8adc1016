using System;
using System.Text;
using System.Reflection;

using Boomlagoon.JSON;


///===================================================
/// <summary>
/// Extracted configuration.
/// </summary>
[Serializable]
public class ConfigConsts : StreamedObjectIfc
{
	/// <summary>
	/// Device performance level that shows shadows.
	/// </summary>
	public const int DevicePerfShowShadows = 5;

	/// <summary>
	/// Device performance level with nice shaders.
	/// </summary>
	public const int DevicePerfNiceShaders = 4;

	/// <summary>
	/// Device performance level with nice pre-renders.
	/// </summary>
	public const int DevicePerfNicePreRenders = 4;

	/// <summary>
	/// Highest device performance level.
	/// </summary>
	public const int DevicePerfHighest = 7;

	/// <summary>
	/// Max resources in a city.
	/// </summary>
	public const int MaxResourcesInCity = 7;

	/// <summary>
	/// Max crafting resources.
	/// </summary>
	public const int MaxCraftingResources = 8;

	/// <summary>
	/// Number of specialists.
	/// </summary>
	public const int NumSpecialists = 7;

	/// <summary>
	/// Max vehicle health.
	/// </summary>
	public const int MaxVehicleHealth = 3;

	/// <summary>
	/// Health bar blink delay.
	/// </summary>
	public const float HealthbarBlinkDelay = 0.4f;

	/// <summary>
	/// Max vehicle / weapon stat value.
	/// </summary>
	public const float MaxVehicleWeaponStatValue = 100f;

	/// <summary>
	/// Tap time.
	/// </summary>
	public const float TapTime = 0.4f;

	/// <summary>
	/// Max AI level.
	/// </summary>
	public const float MaxAILevel = 100f;

	/// <summary>
	/// Low shader LOD.
	/// </summary>
	public const int LowShaderLOD = 200;

	/// <summary>
	/// High shader LOD.
	/// </summary>
	public const int HighShaderLOD = 9999;

	/// <summary>
	/// Low quality level.
	/// </summary>
	public const int QualityLow = 0;

	/// <summary>
	/// High quality level.
	/// </summary>
	public const int QualityHigh = 1;

	/// <summary>
	/// Max quality level.
	/// </summary>
	public const int QualityMax = 2;

	/// <summary>
	/// Constructor.
	/// </summary>
	public ConfigConsts()
	{
	}

	/// <summary>
	/// Gets the config version.
	/// </summary>
	/// <value>The config version.</value>
    public string ConfigVersion { get { return m_configVersion; } }

	/// <summary>
	/// Gets the combat time.
	/// </summary>
	/// <value>The combat time.</value>
    public float CombatTime { get { return m_combatTime; } }

	/// <summary>
	/// Gets the defence time.
	/// </summary>
	/// <value>The defence time.</value>
    public float DefenceTime { get { return m_defenceTime; } }

	/// <summary>
	/// Gets the area damage explosion force.
	/// </summary>
	/// <value>The area damage explosion force.</value>
    public float AreaDamageExplosionForce { get { return m_areaDamageExplosionForce; } }

	/// <summary>
	/// Gets the breakable object explosion force.
	/// </summary>
	/// <value>The breakable object explosion force.</value>
    public float BreakableObjectExplosionForce { get { return m_breakableObjectExplosionForce; } }

	/// <summary>
	/// Gets the ballistic hit force.
	/// </summary>
	/// <value>The ballistic hit force.</value>
    public float BallisticHitForce { get { return m_ballisticHitForce; } }

	/// <summary>
	/// Gets the area damage factor.
	/// </summary>
	/// <value>The area damage factor.</value>
    public float AreaDamageFactor { get { return m_areaDamageFactor; } }

	/// <summary>
	/// Gets the blast wave threshold.
	/// </summary>
	/// <value>The blast wave threshold.</value>
    public float BlastWaveThreshold { get { return m_blastWaveThreshold; } }

	/// <summary>
	/// Gets the global damage scale.
	/// </summary>
	/// <value>The global damage scale.</value>
    public float GlobalDamageScale { get { return m_globalDamageScale; } }

	/// <summary>
	/// Gets the global ROF scale.
	/// </summary>
	/// <value>The global ROF scale.</value>
    public float GlobalROFScale { get { return m_globalROFScale; } }

	/// <summary>
	/// Gets the global reload time scale.
	/// </summary>
	/// <value>The global reload time scale.</value>
    public float GlobalReloadTimeScale { get { return m_globalReloadTimeScale; } }

	/// <summary>
	/// Gets the global range scale.
	/// </summary>
	/// <value>The global range scale.</value>
    public float GlobalRangeScale { get { return m_globalRangeScale; } }

	/// <summary>
	/// Gets the initial enemy weapon inaccuracy.
	/// </summary>
	/// <value>The initial enemy weapon inaccuracy.</value>
    public float InitialEnemyWeaponInaccuracy { get { return m_initialEnemyWeaponInaccuracy; } }

	/// <summary>
	/// Gets the stun time.
	/// </summary>
	/// <value>The stun time.</value>
    public float StunTime { get { return m_stunTime; } }

	/// <summary>
	/// Gets the stun limit.
	/// </summary>
	/// <value>The stun limit.</value>
    public float StunLimit { get { return m_stunLimit; } }

	/// <summary>
	/// Gets the scatter mines explosion force.
	/// </summary>
	/// <value>The scatter mines explosion force.</value>
    public float ScatterMinesExpForce { get { return m_scatterMinesExpForce; } }

	/// <summary>
	/// Gets the scatter mines explosion radius.
	/// </summary>
	/// <value>The scatter mines explosion radius.</value>
    public float ScatterMinesExpRadius { get { return m_scatterMinesExpRadius; } }

	/// <summary>
	/// Gets the scatter mines explosion position.
	/// </summary>
	/// <value>The scatter mines explosion position.</value>
    public float ScatterMinesExpPos { get { return m_scatterMinesExpPos; } }

	/// <summary>
	/// Gets the scatter mines explosion position random.
	/// </summary>
	/// <value>The scatter mines explosion position random.</value>
    public float ScatterMinesExpPosRand { get { return m_scatterMinesExpPosRand; } }

	/// <summary>
	/// Gets the turret return time.
	/// </summary>
	/// <value>The turret return time.</value>
    public float TurretReturnTime { get { return m_turretReturnTime; } }

	/// <summary>
	/// Gets the flash time.
	/// </summary>
	/// <value>The flash time.</value>
    public float FlashTime { get { return m_flashTime; } }

	/// <summary>
	/// Gets the flash multiplier.
	/// </summary>
	/// <value>The flash multiplier.</value>
    public float FlashMultiplier { get { return m_flashMultiplier; } }

	/// <summary>
	/// Gets the flash interval.
	/// </summary>
	/// <value>The flash interval.</value>
    public float FlashInterval { get { return m_flashInterval; } }

	/// <summary>
	/// Gets the unit destruction explosion force radius.
	/// </summary>
	/// <value>The unit destruction explosion force radius.</value>
    public float UnitDestructionExpForceRadius { get { return m_unitDestructionExpForceRadius; } }

	/// <summary>
	/// Gets the AI avoid trees size factor.
	/// </summary>
	/// <value>The AI avoid trees size factor.</value>
    public float AIAvoidTreesSizeFactor { get { return m_aIAvoidTreesSizeFactor; } }

	/// <summary>
	/// Gets the AI report enemy contact distance.
	/// </summary>
	/// <value>The AI report enemy contact distance.</value>
    public float AIReportEnemyContactDistance { get { return m_aIReportEnemyContactDistance; } }

	/// <summary>
	/// Gets the AI recent attack time.
	/// </summary>
	/// <value>The AI recent attack time.</value>
    public float AIRecentAttackTime { get { return m_aIRecentAttackTime; } }

	/// <summary>
	/// Gets the AI protect HQ interval.
	/// </summary>
	/// <value>The AI protect HQ interval.</value>
    public float AIProtectHQInterval { get { return m_aIProtectHQInterval; } }

	/// <summary>
	/// Gets the vehicle kill explosion force.
	/// </summary>
	/// <value>The vehicle kill explosion force.</value>
    public float VehicleKillExplosionForce { get { return m_vehicleKillExplosionForce; } }

	/// <summary>
	/// Gets the max units.
	/// </summary>
	/// <value>The max units.</value>
    public int MaxUnits { get { return m_maxUnits; } }

	/// <summary>
	/// Gets the Update closest enemy interval.
	/// </summary>
	/// <value>The Update closest enemy interval.</value>
    public float UpdateClosestEnemyInterval { get { return m_updateClosestEnemyInterval; } }

	/// <summary>
	/// Gets the preferred target distance factor.
	/// </summary>
	/// <value>The preferred target distance factor.</value>
    public float PreferredTargetDistanceFactor { get { return m_preferredTargetDistanceFactor; } }

	/// <summary>
	/// Gets the max reverse distance.
	/// </summary>
	/// <value>The max reverse distance.</value>
    public float MaxReverseDistance { get { return m_maxReverseDistance; } }

	/// <summary>
	/// Gets the reversing speed factor.
	/// </summary>
	/// <value>The reversing speed factor.</value>
    public float ReversingSpeedFactor { get { return m_reversingSpeedFactor; } }

	/// <summary>
	/// Gets the AI reversing speed factor.
	/// </summary>
	/// <value>The AI reversing speed factor.</value>
    public float AIReversingSpeedFactor { get { return m_AIReversingSpeedFactor; } }

	/// <summary>
	/// Gets the max AR elevation advantage.
	/// </summary>
	/// <value>The max AR elevation advantage.</value>
    public float MaxARElevationAdvantage { get { return m_maxARElevationAdvantage; } }

	/// <summary>
	/// Gets the max AR elevation multiplier.
	/// </summary>
	/// <value>The max AR elevation multiplier.</value>
    public float MaxARElevationMultiplier { get { return m_maxARElevationMultiplier; } }

	/// <summary>
	/// Gets the critical hit factor.
	/// </summary>
	/// <value>The critical hit factor.</value>
    public float CriticalHitFactor { get { return m_criticalHitFactor; } }

	/// <summary>
	/// Gets the damage factor HQ.
	/// </summary>
	/// <value>The damage factor HQ.</value>
    public float DamageFactorHQ { get { return m_damageFactorHQ; } }

	/// <summary>
	/// Gets the area damage penetration.
	/// </summary>
	/// <value>The area damage penetration.</value>
    public float AreaDamagePenetration { get { return m_areaDamagePenetration; } }

	/// <summary>
	/// Gets a value indicating whether this instance is area damage always front armor.
	/// </summary>
	/// <value><c>true</c> if this instance is area damage always front armor; otherwise, <c>false</c>.</value>
    public bool AreaDamageAlwaysFrontArmor { get { return m_areaDamageAlwaysFrontArmor; } }

	/// <summary>
	/// Gets the enemy on route distance.
	/// </summary>
	/// <value>The enemy on route distance.</value>
    public float EnemyOnRouteDistance { get { return m_enemyOnRouteDistance; } }

	/// <summary>
	/// Gets the combat energy.
	/// </summary>
	/// <value>The combat energy.</value>
    public int CombatEnergy { get { return m_combatEnergy; } }

	/// <summary>
	/// Gets the max combat energy.
	/// </summary>
	/// <value>The max combat energy.</value>
    public int CombatMaxEnergy { get { return m_combatMaxEnergy; } }

	/// <summary>
	/// Gets the minimum star bonus.
	/// </summary>
	/// <value>The minimum star bonus.</value>
    public float MinStarBonus { get { return m_minStarBonus; } }

	/// <summary>
	/// Gets the lookout multiplier.
	/// </summary>
	/// <value>The lookout multiplier.</value>
    public float LookoutMultiplier { get { return m_lookoutMultiplier; } }

	/// <summary>
	/// Gets the AI range factor.
	/// </summary>
	/// <value>The AI range factor.</value>
    public float AIRangeFactor { get { return m_aIRangeFactor; } }

	/// <summary>
	/// Gets the enemy consumable start delay.
	/// </summary>
	/// <value>The enemy consumable start delay.</value>
    public float EnemyConsumableStartDelay { get { return m_enemyConsumableStartDelay; } }

	/// <summary>
	/// Gets the enemy consumable chance.
	/// </summary>
	/// <value>The enemy consumable chance.</value>
    public float EnemyConsumableChance { get { return m_enemyConsumableChance; } }

	/// <summary>
	/// Gets the combat unit brightness factor.
	/// </summary>
	/// <value>The combat unit brightness factor.</value>
    public float CombatUnitBrightnessFactor { get { return m_combatUnitBrightnessFactor; } }

	/// <summary>
	/// Gets the first turret.
	/// </summary>
	/// <value>The first turret.</value>
    public string FirstTurret { get { return m_firstTurret; } }

	/// <summary>
	/// Gets the max vehicle speed.
	/// </summary>
	/// <value>The max vehicle speed.</value>
    public float MaxVehicleSpeed { get { return m_maxVehicleSpeed; } }

	/// <summary>
	/// Gets the max weapon attack range.
	/// </summary>
	/// <value>The max weapon attack range.</value>
    public float MaxWeaponAttackRange { get { return m_maxWeaponAttackRange; } }

	/// <summary>
	/// Gets the minefield lifetime.
	/// </summary>
	/// <value>The minefield lifetime.</value>
    public float MinefieldLifetime { get { return m_minefieldLifetime; } }

	/// <summary>
	/// Gets the minefield speed.
	/// </summary>
	/// <value>The minefield speed.</value>
    public float MinefieldSpeed { get { return m_minefieldSpeed; } }

	/// <summary>
	/// Gets the minefield distance.
	/// </summary>
	/// <value>The minefield distance.</value>
    public float MinefieldDistance { get { return m_minefieldDistance; } }

	/// <summary>
	/// Gets the minefield effect.
	/// </summary>
	/// <value>The minefield effect.</value>
    public float MinefieldEffect { get { return m_minefieldEffect; } }

	/// <summary>
	/// Gets the minefield area.
	/// </summary>
	/// <value>The minefield area.</value>
    public float MinefieldArea { get { return m_minefieldArea; } }

	/// <summary>
	/// Gets the rolling minefield lifetime.
	/// </summary>
	/// <value>The rolling minefield lifetime.</value>
    public float RollingMinefieldLifetime { get { return m_rollingMinefieldLifetime; } }

	/// <summary>
	/// Gets the rolling minefield speed.
	/// </summary>
	/// <value>The rolling minefield speed.</value>
    public float RollingMinefieldSpeed { get { return m_rollingMinefieldSpeed; } }

	/// <summary>
	/// Gets the rolling minefield distance.
	/// </summary>
	/// <value>The rolling minefield distance.</value>
    public float RollingMinefieldDistance { get { return m_rollingMinefieldDistance; } }

	/// <summary>
	/// Gets the rolling minefield effect.
	/// </summary>
	/// <value>The rolling minefield effect.</value>
    public float RollingMinefieldEffect { get { return m_rollingMinefieldEffect; } }

	/// <summary>
	/// Gets the rolling minefield area.
	/// </summary>
	/// <value>The rolling minefield area.</value>
    public float RollingMinefieldArea { get { return m_rollingMinefieldArea; } }

	/// <summary>
	/// Gets the rolling minefield mag distance.
	/// </summary>
	/// <value>The rolling minefield mag distance.</value>
    public float RollingMinefieldMagDistance { get { return m_rollingMinefieldMagDistance; } }

	/// <summary>
	/// Gets the rolling minefield mag force.
	/// </summary>
	/// <value>The rolling minefield mag force.</value>
    public float RollingMinefieldMagForce { get { return m_rollingMinefieldMagForce; } }

	/// <summary>
	/// Gets the AI consumable delay minimum.
	/// </summary>
	/// <value>The AI consumable delay minimum.</value>
    public float AIConsumableDelayMin { get { return m_aIConsumableDelayMin; } }

	/// <summary>
	/// Gets the AI consumable delay max.
	/// </summary>
	/// <value>The AI consumable delay max.</value>
    public float AIConsumableDelayMax { get { return m_aIConsumableDelayMax; } }

	/// <summary>
	/// Gets the AI hit and run speed threshold.
	/// </summary>
	/// <value>The AI hit and run speed threshold.</value>
    public float AIHitAndRunSpeedThreshold { get { return m_aIHitAndRunSpeedThreshold; } }

	/// <summary>
	/// Gets the path agent avoidance cost.
	/// </summary>
	/// <value>The path agent avoidance cost.</value>
    public float PathAgentAvoidanceCost { get { return m_pathAgentAvoidanceCost; } }

	/// <summary>
	/// Gets the path agent max time.
	/// </summary>
	/// <value>The path agent max time.</value>
    public float PathAgentMaxTime { get { return m_pathAgentMaxTime; } }

	/// <summary>
	/// Gets the path agent radius offset.
	/// </summary>
	/// <value>The path agent radius offset.</value>
    public float PathAgentRadiusOffset { get { return m_pathAgentRadiusOffset; } }

	/// <summary>
	/// Gets the path agent radius multiplier.
	/// </summary>
	/// <value>The path agent radius multiplier.</value>
    public float PathAgentRadiusMultiplier { get { return m_pathAgentRadiusMultiplier; } }

	/// <summary>
	/// Gets the fixed FOW remove range.
	/// </summary>
	/// <value>The fixed FOW remove range.</value>
    public float FixedFOWRemoveRange { get { return m_fixedFOWRemoveRange; } }

	/// <summary>
	/// Gets the enemy fow remove distance.
	/// </summary>
	/// <value>The enemy fow remove distance.</value>
    public float EnemyFowRemoveDistance { get { return m_enemyFowRemoveDistance; } }

	/// <summary>
	/// Gets a value indicating whether this instance is allow AI reversing.
	/// </summary>
	/// <value><c>true</c> if this instance is allow AI reversing; otherwise, <c>false</c>.</value>
    public bool AllowAIReversing { get { return m_allowAIReversing; } }

	/// <summary>
	/// Gets the max AI reverse distance.
	/// </summary>
	/// <value>The max AI reverse distance.</value>
    public float MaxAIReverseDistance { get { return m_maxAIReverseDistance; } }

	/// <summary>
	/// Gets the max AI reverse angle.
	/// </summary>
	/// <value>The max AI reverse angle.</value>
    public float MaxAIReverseAngle { get { return m_maxAIReverseAngle; } }

	/// <summary>
	/// Gets the target HQ health.
	/// </summary>
	/// <value>The target HQ health.</value>
    public float TargetHQHealth { get { return m_targetHQHealth; } }

	/// <summary>
	/// Gets a value indicating whether this instance is AI check for valid driver target.
	/// </summary>
	/// <value><c>true</c> if this instance is AI check for valid driver target; otherwise, <c>false</c>.</value>
    public bool AICheckForValidDriverTarget { get { return m_aICheckForValidDriverTarget; } }

	/// <summary>
	/// Gets the health bar camera factor.
	/// </summary>
	/// <value>The health bar camera factor.</value>
    public float HealthBarCameraFactor { get { return m_healthBarCameraFactor; } }

	/// <summary>
	/// Gets the default performance level.
	/// </summary>
	/// <value>The default performance level.</value>
    public int DefaultPerfLevel { get { return m_defaultPerfLevel; } }

	/// <summary>
	/// Gets the default select radius.
	/// </summary>
	/// <value>The default select radius.</value>
    public float DefaultSelectRadius { get { return m_defaultSelectRadius; } }

	/// <summary>
	/// Gets the default combat zoom.
	/// </summary>
	/// <value>The default combat zoom.</value>
    public float DefaultCombatZoom { get { return m_defaultCombatZoom; } }

	/// <summary>
	/// Gets the default attack range.
	/// </summary>
	/// <value>The default attack range.</value>
    public float DefaultAttackRange { get { return m_defaultAttackRange; } }

	/// <summary>
	/// Gets the default test level.
	/// </summary>
	/// <value>The default test level.</value>
	public string DefaultTestLevel
    {
        // This is resolved on every read, because CombatSetupNumber is a live application value
        // and is not cached here.
        get
        {
            // Setups 0 to 3 pick their own numbered level. Any other number, including a negative
            // one, falls back to m_defaultTestLevel.
            switch(SingletonMonoPersistent<GameApplication>.Instance.CombatSetupNumber)
            {
                case 0: return m_defaultTestLevel0;
                case 1: return m_defaultTestLevel1;
                case 2: return m_defaultTestLevel2;
                case 3: return m_defaultTestLevel3;
                default: return m_defaultTestLevel;
            }
        }
    }


	/// <summary>
    /// Gets the std test levels.
    /// </summary>
	public string DefaultTestLevel0 { get { return m_defaultTestLevel0; } }

	/// <summary>
    /// Gets the custom test level1.
    /// </summary>
	public string DefaultTestLevel1 { get { return m_defaultTestLevel1; } }

	/// <summary>
    /// Gets the special level 2.
    /// </summary>
	public string DefaultTestLevel2 { get { return m_defaultTestLevel2; } }

	/// <summary>
    /// Gets the special level 3.
    /// </summary>
	public string DefaultTestLevel3 { get { return m_defaultTestLevel3; } }

	/// <summary>
	/// Gets the default test level AI strategy.
	/// </summary>
	/// <value>The default test level AI strategy.</value>
    public AIStrategy DefaultTestLevelAIStrategy { get { return m_defaultTestLevelAIStrategy; } }

	/// <summary>
	/// Gets a value indicating whether the default test level enable FOW.
	/// </summary>
	/// <value><c>True</c> if enable FOW; otherwise, <c>False</c>.</value>
    public bool DefaultTestLevelFOW { get { return m_defaultTestLevelFOW; } }

	/// <summary>
	/// Gets the default test level AI level.
	/// </summary>
	/// <value>The default test level AI level.</value>
    public int DefaultTestLevelAILevel { get { return m_defaultTestLevelAILevel; } }

	/// <summary>
	/// Gets the default test level random seed.
	/// </summary>
	/// <value>The default test level random seed.</value>
    public int DefaultTestLevelRndSeed { get { return m_defaultTestLevelRndSeed; } }

	/// <summary>
	/// Gets a value indicating whether this instance is enabled ipad pro features.
	/// </summary>
	/// <value><c>true</c> if this instance is enabled ipad pro features; otherwise, <c>false</c>.</value>
	public bool EnableiPadProFeatures { get { return m_enableiPadProFeatures; } }

	/// <summary>
	/// Gets the i pad pro map zoom factor.
	/// </summary>
	/// <value>The i pad pro map zoom factor.</value>
    public float IPadProMapZoomFactor { get { return m_iPadProMapZoomFactor; } }

	/// <summary>
	/// Gets the i pad pro combat zoom factor.
	/// </summary>
	/// <value>The i pad pro combat zoom factor.</value>
    public float IPadProCombatZoomFactor { get { return m_iPadProCombatZoomFactor; } }

	/// <summary>
	/// Gets the i pad pro user interface scale factor.
	/// </summary>
	/// <value>The i pad pro user interface scale factor.</value>
    public float IPadProUIScaleFactor { get { return m_iPadProUIScaleFactor; } }

	/// <summary>
	/// Gets the ramming speed factor.
	/// </summary>
	/// <value>The ramming speed factor.</value>
    public float RammingSpeedFactor { get { return m_rammingSpeedFactor; } }

	/// <summary>
	/// Gets the ramming size factor.
	/// </summary>
	/// <value>The ramming size factor.</value>
    public float RammingSizeFactor { get { return m_rammingSizeFactor; } }

	/// <summary>
	/// Gets the big map convoy speed.
	/// </summary>
	/// <value>The big map convoy speed.</value>
    public float BigMapConvoySpeed { get { return m_bigMapConvoySpeed; } }

	/// <summary>
	/// Gets the big map convoy rot speed.
	/// </summary>
	/// <value>The big map convoy rot speed.</value>
    public float BigMapConvoyRotSpeed { get { return m_bigMapConvoyRotSpeed; } }

	/// <summary>
	/// Gets the premium fuel cost factor.
	/// </summary>
	/// <value>The premium fuel cost factor.</value>
    public float PremiumFuelCostFactor { get { return m_premiumFuelCostFactor; } }
	
	/// <summary>
	/// Gets the maximum fuel.
	/// </summary>
	/// <value>The max fuel.</value>
    public int MaxFuel { get { return m_maxFuel; } }
	
	/// <summary>
	/// Gets the fuel per drop.
	/// </summary>
	/// <value>The fuel per drop.</value>
    public int FuelPerDrop { get { return m_fuelPerDrop; } }
	
	/// <summary>
	/// Gets the secconds between fuel drops.
	/// </summary>
	/// <value>The secconds between fuel drops.</value>
    public int SecondsBetweenFuelDrops { get { return m_secondsBetweenFuelDrops; } }

	/// <summary>
	/// Gets the time (in seconds) that must pass after watching an Ad before watching any again.
	/// </summary>
	/// <value>The seconds between watching Ads.</value>
    public int MinimumSecondsBetweenWatchingAds { get { return m_minimumSecondsBetweenWatchingAds; } }

	/// <summary>
	/// Gets the maximum times that it can watch ads for fuel.
	/// </summary>
	/// <value>The the maximum ad watching per period.</value>
    public int MaximumWatchingAdsPerPeriod { get { return m_maximumWatchingAdsPerPeriod; } }

	/// <summary>
	/// Gets the ad watching period in seconds.
	/// </summary>
	/// <value>The ad Watching Period In Seconds.</value>
    public int AdWatchingPeriodInSeconds { get { return m_adWatchingPeriodInSeconds; } }

	/// <summary>
	/// Gets the premium cost for daily mission.
	/// </summary>
	/// <value>The premium cost for daily.</value>
    public int PremiumCostForDaily { get { return m_premiumCostForDaily; } }

	/// <summary>
	/// Gets the ambush currency cost per level.
	/// </summary>
	/// <value>The ambush currency cost per level.</value>
    public int AmbushCurrencyCostPerLevel { get { return m_ambushCurrencyCostPerLevel; } }

	/// <summary>
	/// Gets the minimum level at which daily missions are available.
	/// </summary>
	/// <value>The minimum level daily missions.</value>
    public int MinLevelDailyMissions { get { return m_minLevelDailyMissions; } }

	/// <summary>
	/// Gets the minimum level at which PVP is available.
	/// </summary>
	/// <value>The minimum level PV.</value>
    public int MinLevelPVP { get { return m_minLevelPVP; } }

	/// <summary>
	/// Gets the minimum level at which combat talk is available.
	/// </summary>
	/// <value>The minimum level combat talk.</value>
    public int MinLevelCombatTalk { get { return m_minLevelCombatTalk; } }

	/// <summary>
	/// Gets the time in minutes it takes to repair a default, zero health vehicle to 50%.
	/// </summary>
    public float VehicleRepairTime { get { return m_vehicleRepairTime; } }

	/// <summary>
	/// Gets the level modifier for vehicle repair time.
	/// <para>A vehicle that is at a higher level than another one will require more time to repair</para>
	/// <para>to the same level. For each point of level difference there will be a percentage change</para>
	/// <para>in repair time.</para>
	/// </summary>
    public float VehicleRepairLevelModifier { get { return m_vehicleRepairLevelModifier; } }

	/// <summary>
	/// Gets the health modifier for vehicle repair time.
	/// <para>A vehicle that is missing more vehicle health points than another one</para>
	/// <para>will require more repair time to repair them.</para>
	/// <para>For each health point that is missing there will be an increase in repair</para>
	/// <para>time of a certain percentage.</para>
	/// </summary>
    public float VehicleRepairHealthModifier { get { return m_vehicleRepairHealthModifier; } }

	/// <summary>
	/// Gets the health penalty for vehicle repair time.
	/// <para>A vehicle that is damage will take longer to repair than if the repair process is</para>
	/// <para>started when the vehicle has full health.</para>
	/// <para>For each health point that has been lost since full health there will be an increase in repair</para>
	/// <para>time of a certain percentage.</para>
	/// </summary>
    public float VehicleRepairHealthPenalty { get { return m_vehicleRepairHealthPenalty; } }


	#region AndroidDevicePerf

	/// <summary>
	/// Tier 0 has no initializers, so its threshold and levels are 0 unless SetupFromJson sets
	/// them.
	/// </summary>
	private float m_androidPerf0Treshold;
	private int m_androidPerf0PerfLevel;
	private int m_androidPerf0QualityLevel;

	/// <summary>
	/// Gets the Android performance 0 treshold.
	/// </summary>
	/// <value>The android perf0 treshold.</value>
    public float AndroidPerf0Treshold { get { return m_androidPerf0Treshold; } }

	/// <summary>
	/// Gets the Android performance 0 level.
	/// </summary>
	/// <value>The android performance 0 level.</value>
    public int AndroidPerf0PerfLevel { get { return m_androidPerf0PerfLevel; } }

	/// <summary>
	/// Gets the Android quality 0 level.
	/// </summary>
	/// <value>The android quality 0 level.</value>
    public int AndroidPerf0QualityLevel { get { return m_androidPerf0QualityLevel; } }



	/// <summary>
	/// Tier thresholds fall from tier 1 to tier 4 (0.1, 0.05, 0.0222, 0.0181) while perf levels
	/// rise (2, 4, 6, 7). Keep this order when editing tiers.
	/// </summary>
	private float m_androidPerf1Treshold = 0.1f;
	private int m_androidPerf1PerfLevel = 2;
	private int m_androidPerf1QualityLevel = ConfigConsts.QualityLow;

	/// <summary>
	/// Gets the Android performance 1 treshold.
	/// </summary>
	/// <value>The android perf1 treshold.</value>
    public float AndroidPerf1Treshold { get { return m_androidPerf1Treshold; } }

	/// <summary>
	/// Gets the Android performance 1 level.
	/// </summary>
	/// <value>The android performance 1 level.</value>
    public int AndroidPerf1PerfLevel { get { return m_androidPerf1PerfLevel; } }

	/// <summary>
	/// Gets the Android quality 1 level.
	/// </summary>
	/// <value>The android quality 1 level.</value>
    public int AndroidPerf1QualityLevel { get { return m_androidPerf1QualityLevel; } }
	


	/// <summary>
	/// Tier 2 keeps low quality but doubles tier 1's perf level.
	/// </summary>
	private float m_androidPerf2Treshold = 0.05f;
	private int m_androidPerf2PerfLevel = 4;
	private int m_androidPerf2QualityLevel = ConfigConsts.QualityLow;

	/// <summary>
	/// Gets the Android performance 2 treshold.
	/// </summary>
	/// <value>The android perf2 treshold.</value>
    public float AndroidPerf2Treshold { get { return m_androidPerf2Treshold; } }

	/// <summary>
	/// Gets the Android performance 2 level.
	/// </summary>
	/// <value>The android performance 2 level.</value>
    public int AndroidPerf2PerfLevel { get { return m_androidPerf2PerfLevel; } }

	/// <summary>
	/// Gets the Android quality 2 level.
	/// </summary>
	/// <value>The android quality 2 level.</value>
    public int AndroidPerf2QualityLevel { get { return m_androidPerf2QualityLevel; } }
	


	/// <summary>
	/// Tier 3 is the first tier with high quality.
	/// </summary>
	private float m_androidPerf3Treshold = 0.0222f;
	private int m_androidPerf3PerfLevel = 6;
	private int m_androidPerf3QualityLevel = ConfigConsts.QualityHigh;

	/// <summary>
	/// Gets the Android performance 3 treshold.
	/// </summary>
	/// <value>The android perf3 treshold.</value>
    public float AndroidPerf3Treshold { get { return m_androidPerf3Treshold; } }

	/// <summary>
	/// Gets the Android performance 3 level.
	/// </summary>
	/// <value>The android performance 3 level.</value>
    public int AndroidPerf3PerfLevel { get { return m_androidPerf3PerfLevel; } }

	/// <summary>
	/// Gets the Android quality 3 level.
	/// </summary>
	/// <value>The android quality 3 level.</value>
    public int AndroidPerf3QualityLevel { get { return m_androidPerf3QualityLevel; } }
	


	/// <summary>
	/// The top tier's perf level of 7 equals DevicePerfHighest, and its quality is QualityMax.
	/// </summary>
	private float m_androidPerf4Treshold = 0.0181f;
	private int m_androidPerf4PerfLevel = 7;
	private int m_androidPerf4QualityLevel = ConfigConsts.QualityMax;

	/// <summary>
	/// Gets the Android performance 4 treshold.
	/// </summary>
	/// <value>The android perf4 treshold.</value>
    public float AndroidPerf4Treshold { get { return m_androidPerf4Treshold; } }

	/// <summary>
	/// Gets the Android performance 4 level.
	/// </summary>
	/// <value>The android performance 4 level.</value>
    public int AndroidPerf4PerfLevel { get { return m_androidPerf4PerfLevel; } }

	/// <summary>
	/// Gets the Android quality 4 level.
	/// </summary>
	/// <value>The android quality 4 level.</value>
    public int AndroidPerf4QualityLevel { get { return m_androidPerf4QualityLevel; } }


	/// <summary>
	/// Gets the android select radius low inches.
	/// </summary>
	/// <value>The android select radius low inches.</value>
	public float AndroidSelectRadiusLowInches { get { return m_androidSelectRadiusLowInches; } }
	/// <summary>
	/// The low-inches value pairs with the low radius below, and the hi-inches value pairs with the
	/// hi radius.
	/// </summary>
	private float m_androidSelectRadiusLowInches = 4.7f;		// min screen ...


	/// <summary>
	/// Gets the android select radius hi inches.
	/// </summary>
	/// <value>The android select radius hi inches.</value>
	public float AndroidSelectRadiusHiInches { get { return m_androidSelectRadiusHiInches; } }
	private float m_androidSelectRadiusHiInches = 12.9f;			// Pad size (in inches)

	/// <summary>
	/// Gets the android select radius low radius.
	/// </summary>
	/// <value>The android select radius low radius.</value>
	public float AndroidSelectRadiusLowRadius { get { return m_androidSelectRadiusLowRadius; } }
	/// <summary>
	/// The radius shrinks as inches grow: 15 at the low end and 5 at the high end.
	/// </summary>
	private float m_androidSelectRadiusLowRadius = 15;				// iphone 4/5; in pixels

	/// <summary>
	/// Gets the android select radius hi radius.
	/// </summary>
	/// <value>The android select radius hi radius.</value>
	public float AndroidSelectRadiusHiRadius { get { return m_androidSelectRadiusHiRadius; } }
	private float m_androidSelectRadiusHiRadius = 5;				// ipad2; in pixels


	/// <summary>
	/// Gets the android combat zoom low.
	/// </summary>
	/// <value>The android combat zoom low.</value>
	public float AndroidCombatZoomLow { get { return m_androidCombatZoomLow; } }
	/// <summary>
	/// The low zoom pairs with the low end and the hi zoom with the high end: 120 against 180.
	/// </summary>
	private float m_androidCombatZoomLow = 120;

	/// <summary>
	/// Gets the android combat zoom hi.
	/// </summary>
	/// <value>The android combat zoom hi.</value>
	public float AndroidCombatZoomHi { get { return m_androidCombatZoomHi; } }
	private float m_androidCombatZoomHi = 180;

	/// <summary>
	/// Gets the android drag treshold low.
	/// </summary>
	/// <value>The android drag treshold low.</value>
	public float AndroidDragTresholdLow { get { return m_androidDragTresholdLow; } }
	/// <summary>
	/// The drag threshold doubles from the low end to the high end: 10 to 20.
	/// </summary>
	private float m_androidDragTresholdLow = 10.0f;

	/// <summary>
	/// Gets the android drag treshold hi.
	/// </summary>
	/// <value>The android drag treshold hi.</value>
	public float AndroidDragTresholdHi { get { return m_androidDragTresholdHi; } }
	private float m_androidDragTresholdHi = 20.0f;



	#endregion



	/// <summary>
	/// Supported Languages.
	/// </summary>
	public readonly string[] SupportedLanguages = new string[] { "English", "German", "Italian", "Spanish", "Portuguese", "Turkish", "Russian", "French" };

    /// <summary>
    /// Gets the consts instance.
    /// </summary>
	/// <value>The inst.</value>
	public static ConfigConsts Inst
    {
		// This goes through ConfigManager on every access and is not cached, so it always returns
		// the consts of the ConfigData that is current at that moment.
		get { return ConfigManager.Instance.ConfigData.Consts; }
    }


    /// <summary>
    /// Write constants as JSON.
    /// </summary>
	/// <param name="writer">Writer.</param>
	public bool WriteAsJson(System.IO.TextWriter writer)
    {
        // The output is a JSON array holding one { "Constant", "Value" } object per field.
        // SetupFromJson reads back the same shape.
        writer.Write("[");
		Type type = GetType();
		// Static members are left out, so the public const values above are never written. Both
		// public and private instance fields are included, the Android tier fields among them.
		// Reflection does not promise any field order.
		FieldInfo[] fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
		// The first entry gets no separator and every later entry gets a leading ",".
		string comma = string.Empty;
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo field = fields[i];

			// readonly fields are skipped, so SupportedLanguages is never written.
			if (field.IsInitOnly)
				continue;


            // Every remaining field must be a type that SimpleObjectStream treats as primitive. A
            // new field of any other type trips this assert.
            DebugUtils.Assert(SimpleObjectStream.IsPrimitive(field.FieldType), "not a primitive type: " + field.Name);


            // Enums, strings and bools are quoted and numbers are not. A bool is written as "True"
            // or "False", which is the text form of Convert.ToString.
            string qot = string.Empty;
            if (field.FieldType.IsEnum ||
                field.FieldType == typeof(string) ||
                field.FieldType == typeof(bool))
                qot = "\"";


			// An unset string such as m_configVersion is null and writes an empty value, which
			// becomes "" because strings are quoted.
			object val = field.GetValue(this);
			// The invariant culture keeps "." as the decimal mark whatever the device locale is.
			// For example 0.0222f is written as 0.0222, and m_combatTime is written with Value
			// 240.
			writer.Write(comma +
			             " { \"Constant\": \"" + (SimpleObjectStream.ToJsonName(field.Name)) + "\"" +
						 ", \"Value\": " + qot + (val == null ? string.Empty : Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture)) + qot + " }");
			// Set after the first entry is written, so only later entries get the separator.
			comma = ",";

		}
		
		// The closing bracket is written even when no field qualified, which gives "[ ]".
		writer.Write(" ]");

		// Always returns true. Failures show up only through the assert above.
		return true;
	}


	/// <summary>
	/// Setups from json.
	/// </summary>
	/// <param name="jsonValue">Json value.</param>
	public bool SetupFromJson(JSONValue jsonValue)
	{
		Type type = GetType();
		// The input must be an array in the shape that WriteAsJson produces.
		JSONArray constantsArray = jsonValue.Array;
		foreach (JSONValue constVal in constantsArray)
		{
			JSONObject constObj = constVal.Obj;

			// An entry missing either key stops the load with false. Entries before it have
			// already been applied to this instance and are not rolled back.
			if (!constObj.ContainsKey("Constant") || !constObj.ContainsKey("Value"))
				return false;

			// ToFieldName maps the JSON name back to a field name, the reverse of the ToJsonName
			// call in WriteAsJson.
			string fieldName = SimpleObjectStream.ToFieldName(constObj.GetString("Constant"));
			// IgnoreCase lets the converted name match the field even if its case differs.
			FieldInfo fi = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
			if (fi == null)
			{
				// Unknown constants are skipped quietly, so data can carry names this class lacks
				// without failing the load.
				continue;
			}

			// The value goes through its string form and is converted to the field's own type by
			// SimpleObjectStream.
			object val = SimpleObjectStream.GetValue(fi.FieldType, constObj.GetValue("Value").ToString());
			fi.SetValue(this, val);
		}

		// Returns true even when no entry matched a field, as long as every entry had both keys.
		return true;
	}




    #region values

    /// <summary>
    /// No default, so this stays null until data sets it.
    /// </summary>
    private string m_configVersion;

    /// <summary>
    /// Combat and defence time have working defaults of 240 each, unlike most numeric fields here.
    /// </summary>
    private float m_combatTime = 240.0f;
    private float m_defenceTime = 240.0f;

    /// <summary>
    /// Most numeric fields start at -1 and rely on SetupFromJson to overwrite them. A -1 read at
    /// runtime means the data did not supply that constant.
    /// </summary>
    private float m_areaDamageExplosionForce = -1.0f;
    private float m_breakableObjectExplosionForce = -1.0f;
    private float m_ballisticHitForce = -1.0f;

    private float m_areaDamageFactor = -1.0f;

    private float m_blastWaveThreshold = -1.0f;

    private float m_globalDamageScale = -1.0f;
    private float m_globalROFScale = -1.0f;
    private float m_globalReloadTimeScale = -1.0f;
    private float m_globalRangeScale = -1.0f;

    private float m_initialEnemyWeaponInaccuracy = -1.0f;

    private float m_stunTime = -1.0f;
    private float m_stunLimit = -1.0f;

    /// <summary>
    /// The scatter-mine values have real defaults and work without data.
    /// </summary>
    private float m_scatterMinesExpForce = 6000.0f;
    private float m_scatterMinesExpRadius = 50.0f;
    private float m_scatterMinesExpPos = 0.2f;
    private float m_scatterMinesExpPosRand = 3.3f;
    private float m_turretReturnTime = 2.0f;

    private float m_flashTime = -1.0f;
    private float m_flashMultiplier = -1.0f;
    private float m_flashInterval = -1.0f;

    private float m_unitDestructionExpForceRadius = -1.0f;

    private float m_aIAvoidTreesSizeFactor = -1.0f;
    private float m_aIReportEnemyContactDistance = -1.0f;
    private float m_aIRecentAttackTime = -1.0f;

    private float m_aIProtectHQInterval = -1.0f;

    private float m_vehicleKillExplosionForce = -1.0f;

    /// <summary>
    /// An int sentinel: -1 until set by data.
    /// </summary>
    private int m_maxUnits = -1;

    private float m_updateClosestEnemyInterval = -1.0f;

    private float m_preferredTargetDistanceFactor = -1.0f;

    /// <summary>
    /// The player reverse distance defaults to 50, while the AI limit further down defaults to 35.
    /// </summary>
    private float m_maxReverseDistance = 50.0f;
    private float m_reversingSpeedFactor = -1.0f;
    private float m_AIReversingSpeedFactor = -1.0f;

    private float m_maxARElevationAdvantage = -1.0f;
    private float m_maxARElevationMultiplier = -1.0f;
    private float m_criticalHitFactor = -1.0f;

    private float m_damageFactorHQ = -1.0f;

    private float m_areaDamagePenetration = -1.0f;
	/// <summary>
	/// Written as "False" while unchanged.
	/// </summary>
	private bool m_areaDamageAlwaysFrontArmor = false;

    private float m_enemyOnRouteDistance = -1.0f;

    /// <summary>
    /// Energy and max energy are both -1 until loaded. Nothing here keeps energy at or below the
    /// max.
    /// </summary>
    private int m_combatEnergy = -1;
    private int m_combatMaxEnergy = -1;

    private float m_minStarBonus = -1.0f;

    private float m_lookoutMultiplier = -1.0f;

    private float m_aIRangeFactor = -1.0f;
    private float m_enemyConsumableStartDelay = -1.0f;
    private float m_enemyConsumableChance = -1.0f;

    private float m_combatUnitBrightnessFactor = -1.0f;

    private string m_firstTurret;

    private float m_maxVehicleSpeed = -1.0f;
    private float m_maxWeaponAttackRange = -1.0f;

    /// <summary>
    /// The plain and rolling minefields share the same five defaults.
    /// </summary>
    private float m_minefieldLifetime = 8.0f;
    private float m_minefieldSpeed = 2.5f;
    private float m_minefieldDistance = 10.0f;
    private float m_minefieldEffect = 0.2f;
    private float m_minefieldArea = 50.0f;

    private float m_rollingMinefieldLifetime = 8.0f;
    private float m_rollingMinefieldSpeed = 2.5f;
    private float m_rollingMinefieldDistance = 10.0f;
    private float m_rollingMinefieldEffect = 0.2f;
    private float m_rollingMinefieldArea = 50.0f;
    /// <summary>
    /// Only the rolling minefield has the mag distance and mag force pair.
    /// </summary>
    private float m_rollingMinefieldMagDistance = 80.0f;
    private float m_rollingMinefieldMagForce = 8.0f;

    /// <summary>
    /// The defaults form a 5 to 15 range, and only the data can move either end.
    /// </summary>
    private float m_aIConsumableDelayMin = 5.0f;
    private float m_aIConsumableDelayMax = 15.0f;

    private float m_aIHitAndRunSpeedThreshold = 11.0f;

    /// <summary>
    /// The path-agent values have real defaults and work without data.
    /// </summary>
    private float m_pathAgentAvoidanceCost = 50.0f;
    private float m_pathAgentMaxTime = 50.0f;
    private float m_pathAgentRadiusOffset = 0.67f;
    private float m_pathAgentRadiusMultiplier = 2.50f;

    private float m_fixedFOWRemoveRange = 25.0f;

    private float m_enemyFowRemoveDistance = 15.0f;

    /// <summary>
    /// Reversing by the AI is on by default, limited by the distance and angle below.
    /// </summary>
    private bool m_allowAIReversing = true;
    private float m_maxAIReverseDistance = 35.0f;
    private float m_maxAIReverseAngle = 100.0f;

    private float m_targetHQHealth = 0.75f;

    private bool m_aICheckForValidDriverTarget = true;

	private bool m_enableiPadProFeatures = true;

    private float m_healthBarCameraFactor = -1.0f;

    /// <summary>
    /// An int sentinel: -1 until set by data.
    /// </summary>
    private int m_defaultPerfLevel = -1;

    private float m_defaultSelectRadius = -1.0f;
    private float m_defaultCombatZoom = -1.0f;
    private float m_defaultAttackRange = -1.0f;

    /// <summary>
    /// This is the fallback that DefaultTestLevel returns for a setup number outside 0 to 3.
    /// </summary>
    private string m_defaultTestLevel;
    /// <summary>
    /// DefaultTestLevel returns levels 0 to 3 when CombatSetupNumber is 0 to 3.
    /// </summary>
    private string m_defaultTestLevel0;
    private string m_defaultTestLevel1;
    private string m_defaultTestLevel2;
    private string m_defaultTestLevel3;

    /// <summary>
    /// Invalid and -1 here mean the test-level settings were not supplied.
    /// </summary>
    private AIStrategy m_defaultTestLevelAIStrategy = AIStrategy.Invalid;
    private bool m_defaultTestLevelFOW = false;
    private int m_defaultTestLevelAILevel = -1;
    private int m_defaultTestLevelRndSeed = -1;

    /// <summary>
    /// These three factors have working defaults and are exposed alongside the
    /// EnableiPadProFeatures flag.
    /// </summary>
    private float m_iPadProMapZoomFactor = 1.55f;
    private float m_iPadProCombatZoomFactor = 1.50f;
    private float m_iPadProUIScaleFactor = 1.30f;

	private float m_rammingSpeedFactor = -1.0f;
	private float m_rammingSizeFactor = -1.0f;

	private float m_bigMapConvoySpeed = -1.0f;
	private float m_bigMapConvoyRotSpeed = -1.0f;

	private float m_premiumFuelCostFactor = -1.0f;
	
	/// <summary>
	/// The fuel, ad and level values are all ints, and each stays -1 until the data provides it.
	/// </summary>
	private int m_maxFuel = -1;
	private int m_fuelPerDrop = -1;
	private int m_secondsBetweenFuelDrops = -1;
	private int m_minimumSecondsBetweenWatchingAds = -1;
	private int m_maximumWatchingAdsPerPeriod = -1;
	private int m_adWatchingPeriodInSeconds = -1;
	private int m_premiumCostForDaily = -1;
	private int m_ambushCurrencyCostPerLevel = -1;
	private int m_minLevelDailyMissions = -1;
	private int m_minLevelPVP = -1;
	private int m_minLevelCombatTalk = -1;

    /// <summary>
    /// The repair time and its modifiers stay -1 until set by data. The property docs give their
    /// units and meaning.
    /// </summary>
    private float m_vehicleRepairTime = -1.0f;
    private float m_vehicleRepairLevelModifier = -1.0f;
    private float m_vehicleRepairHealthModifier = -1.0f;
    private float m_vehicleRepairHealthPenalty = -1.0f;

    #endregion
}
