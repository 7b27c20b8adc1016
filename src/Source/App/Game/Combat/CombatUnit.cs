/*
 * Runs one combat unit, whether vehicle, drone, bunker or camp. It covers health and damage,
 * target scanning, fog-of-war visibility, timed status effects, and the rings, reticles, outlines
 * and lights drawn around the unit. Setup runs in Awake, then Init, then PostInit, and only
 * PostInit sets the flag that lets Update, FixedUpdate and LateUpdate run. FixedUpdate ticks timed
 * effects, scans the opposite side on alternate physics steps and refreshes fog-of-war state,
 * while Update animates visuals from that state. Every damage path ends in DoDamage and WillItHit,
 * and Kill is an overridable hook while KillPart1 and KillPart2 hold the shared death steps.
 * Shared materials, range renderers, unit lists and pools live on CombatUnitManager and other
 * singletons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CombatUnit : MonoBehaviour
{
    /// <summary>
    /// Seconds an enemy stays fog-of-war visible after TriggerFOWVisible; FixedUpdate counts
    /// m_fowVisibleTimer down from this value.
    /// </summary>
    const float FOWVisibleDuration = 4f;
    /// <summary>
    /// FOWVisibleFading becomes true this long after a trigger, i.e. once the timer drops below 4 -
    /// 0.8 = 3.2, and UpdateFOW only calls RemoveFOW before that point.
    /// </summary>
    const float FOWVisibleFadeDelay = 0.8f;
    /// <summary>
    /// Extra size of the select ring relative to the target ring, applied on top of the animated
    /// ring scale.
    /// </summary>
    const float SelectHelperScale = 1.3f;
    /// <summary>
    /// Length in seconds of the half-sine flash on the unit range, counted from
    /// m_unitRangeFlashTime.
    /// </summary>
    const float UnitRangeFlashDuration = 1f;
    /// <summary>
    /// While flashing, turn lights change state every 0.35 seconds of unscaled time.
    /// </summary>
    const float TurnlightsBlinkInterval = 0.35f;
    /// <summary>
    /// Multiplies the ring's z scale to size the turret indicator mesh in Update.
    /// </summary>
    const float TurretIndicatorMeshRadius = 1.885f;

    /// <summary>
    /// Ring under the unit; PostInit gives it a two-material array that all units on the same side
    /// share.
    /// </summary>
    [SerializeField]
    Renderer m_targetHelper;

    /// <summary>
    /// Selection ring; PostInit destroys it for enemies, bunkers and camps and disables it for
    /// drones.
    /// </summary>
    [SerializeField]
    Renderer m_selectHelper;

    // Cached references from AttachedTo ConfigVehicle
    protected StateVehicle m_stateVehicle;
    protected ConfigVehicle m_configVehicle;

    Vector3 m_position;
    Vector3 m_position2d;
    Vector3 m_direction2d;
    protected bool m_enemy;

    public enum UnitSpawnState
    {
        Unknown = 0,
        Invisible = 1,
        Visible = 2
    }

    /// <summary>
    /// Unknown until set; Init makes every unit Visible except enemy vehicles, which keep whatever
    /// SpawnState was assigned. Scans, range display and fog-of-war removal treat only Visible
    /// units as present.
    /// </summary>
    protected UnitSpawnState m_unitSpawnState;

    protected bool m_underEMP;
    /// <summary>
    /// Time.time at which the EMP effect ends; FixedUpdate clears m_underEMP once it has passed.
    /// </summary>
    protected float m_underEMPTime;
    protected bool m_underGasBurst;
    protected float m_underGasBurstTime;
    /// <summary>
    /// Force dealt by each gas tick and the time of the next tick; FixedUpdate applies at most one
    /// tick per second.
    /// </summary>
    float m_underGasBurstEffect;
    float m_underGasBurstNextDmgTime;
    /// <summary>
    /// Multiplier on armor in DoDamage. Init sets it to 1, and ShieldsUp reports any other value.
    /// </summary>
    protected float m_shield;
    /// <summary>
    /// Added directly to the hit chance in WillItHit while ApplyAimedShot has set it; 0 when
    /// inactive.
    /// </summary>
    protected float m_aimedShot;

    public enum UnitState
    {
        Alive,
        Killed
    }

    UnitState m_unitState;

    float m_health;

    /// <summary>
    /// Smoothed copy of NormalizedHealth, eased toward it in FixedUpdate so health displays can
    /// animate.
    /// </summary>
    protected float m_normalizedHealthAnimated = 1.0f;

    protected BoxCollider m_mainCollider;

    protected float m_attackRange;
    protected UnitType m_unitType;
    /// <summary>
    /// Multipliers set for a limited time by the Apply methods and reset to 1 by the matching
    /// Cancel method; 1 means no change.
    /// </summary>
    protected float m_performanceBoost = 1.0f;
    protected float m_rangeIncrease = 1.0f;
    protected float m_penetrationIncrease = 1.0f;
    protected float m_damageIncrease = 1.0f;
    protected float m_aoeIncrease = 1.0f;
    protected float m_rofIncrease = 1.0f;

    // weapons
    protected CombatWeapon m_primaryWeapon;
    /// <summary>
    /// Every weapon on the unit; KillPart1 cleans up, detaches and hides each one.
    /// </summary>
    protected List<CombatWeapon> m_listAllWeapons = new List<CombatWeapon>();

    protected Transform m_turretLocation;

    // effects
    Transform m_locator;
    GameObject m_vsSmokeGO;
    ParticleSystem m_vsSmokePS;
    GameObject m_vsFireGO;
    ParticleSystem m_vsFirePS;

    // ring size animation
    float m_targetRingScale = 1f;
    float m_currentRingScale = 1f;
    Vector3 m_originalRingScale;

    Transform m_targetReticle;
    bool m_showTargetReticle;
    bool m_showTutorialTargetReticle;
    /// <summary>
    /// A counter, not a flag. Each EnableAbilityWeaponTargetMode adds one and its delayed cancel
    /// removes one, and the reticle is forced on while it is above zero.
    /// </summary>
    int m_abilityWeaponTarget;

    GameObject m_ofsIndicator;
    GameObject m_bbIndicator;
    CombatWTIndicator m_wtIndicator;

    GameObject m_newHealthbar;
    SpriteRenderer m_newHealthbarSR;

    public Renderer TargetHelper
    {
        get { return m_targetHelper; }
    }

    public StateVehicle StateVehicle
    {
        get { return m_stateVehicle; }
    }

    public ConfigVehicle ConfigVehicle
    {
        get { return m_configVehicle; }
    }

    public Vector3 Position
    {
        get { return m_position; }
    }

    public Vector3 Position2D
    {
        get { return m_position2d; }
    }

    public Vector3 Direction2D
    {
        get { return m_direction2d; }
    }

    public bool Enemy
    {
        get { return m_enemy; }
        set { m_enemy = value; }
    }

    /// <summary>
    /// Overridable; here it is the enemy chosen by the last ScanEnemies.
    /// </summary>
    public virtual CombatUnit WeaponTarget
    {
        get { return m_closestValidEnemy; }
    }

    public UnitSpawnState SpawnState
    {
        get { return m_unitSpawnState; }
        set { m_unitSpawnState = value; }
    }

    public bool UnderEMP
    {
        get { return m_underEMP; }
    }

    public bool UnderGasBurst
    {
        get { return m_underGasBurst; }
    }

    public float Shield
    {
        get { return m_shield; }
    }

    public bool ShieldsUp
    {
        // True whenever the shield multiplier is not approximately 1, so values above 1 count as
        // well as values below.
        get { return Mathf.Approximately(m_shield, 1f) ? false : true; }
    }

    public float AimedShot
    {
        get { return m_aimedShot; }
    }

    public bool AimedShotEnabled
    {
        get { return m_aimedShot > 0f; }
    }

    public float PerformanceBoost
    {
        get { return m_performanceBoost; }
    }

    public float RangeIncrease
    {
        get { return m_rangeIncrease; }
    }

    public float PenetrationIncrease
    {
        get { return m_penetrationIncrease; }
    }

    public float DamageIncrease
    {
        get { return m_damageIncrease; }
    }

    public float AOEIncrease
    {
        get { return m_aoeIncrease; }
    }

    public float ROFIncrease
    {
        get { return m_rofIncrease; }
    }

    public UnitState UnState
    {
        get { return m_unitState; }
    }

    public float Health
    {
        get
        {
            return m_health;
        }

        set
        {
            m_health = value;
        }
    }

    public float OriginalHealth
    {
        // Full health from the vehicle config; damage scaling, heal percentages and icon sizes are
        // measured against it.
        get { return m_configVehicle.Health; }
    }

    public float NormalizedHealth
    {
        // Current health as a fraction of config health, e.g. 30 of 120 gives 0.25. It can go
        // below 0 because DoDamage subtracts without clamping.
        get { return ((Health * 1.0f) / OriginalHealth); }
    }

    public float NormalizedHealthAnimated
    {
        get { return m_normalizedHealthAnimated; }
    }

    public BoxCollider MainCollider
    {
        get { return m_mainCollider; }
    }

    public Vector3 UnitCenter
    {
        // World-space centre of the main box collider; used as the aim point, the scan target and
        // the anchor for icons and effects.
        get { return m_mainCollider.transform.TransformPoint(m_mainCollider.center); }
    }

    public Vector3 UnitTop
    {
        // World-space centre of the collider's top face; line-of-sight rays in ScanEnemies aim
        // here, and ScanEnemyPosition falls back to it.
        get { return m_mainCollider.transform.TransformPoint(m_mainCollider.center + new Vector3(0f, m_mainCollider.size.y * 0.5f, 0f)); }
    }

    public float AttackRange
    {
        get { return m_attackRange; }
    }

    public UnitType Type
    {
        get { return m_unitType; }
        set { m_unitType = value; }
    }

    public CombatWeapon PrimaryWeapon
    {
        get { return m_primaryWeapon; }
    }

    public Transform TurretLocation
    {
        set { m_turretLocation = value; }
    }

    public Transform Locator
    {
        get { return m_locator; }
        set { m_locator = value; }
    }

    public float TargetRingScale
    {
        get { return m_targetRingScale; }
        set { m_targetRingScale = value; }
    }

    public float CurrentRingScale
    {
        get { return m_currentRingScale; }
    }

    public Vector3 OriginalRingScale
    {
        get { return m_originalRingScale; }
    }

    public bool ShowTargetReticle
    {
        set { m_showTargetReticle = value; }
    }

    public bool ShowTutorialTargetReticle
    {
        set { m_showTutorialTargetReticle = value; }
    }

    public GameObject OFSIndicator
    {
        get { return m_ofsIndicator; }
        set { m_ofsIndicator = value; }
    }

    public GameObject BBIndicator
    {
        get { return m_bbIndicator; }
        set { m_bbIndicator = value; }
    }

    public CombatWTIndicator WTIndicator
    {
        get { return m_wtIndicator; }
        set { m_wtIndicator = value; }
    }

    public GameObject NewHealthbar
    {
        get { return m_newHealthbar; }
        set { m_newHealthbar = value; }
    }

    public SpriteRenderer NewHealthbarSR
    {
        get { return m_newHealthbarSR; }
        set { m_newHealthbarSR = value; }
    }

    /// <summary>
    /// Finds and hides the optional target reticle, and asserts that a BoxCollider is on the same
    /// object. It also builds the raycast mask for line-of-sight checks and makes sure the two
    /// shared range renderers exist.
    /// </summary>
    protected virtual void Awake()
    {
        m_targetReticle = Utilities.FindNamedChildObject(transform, UIPaths.ObjectTargetReticle);
        if (m_targetReticle != null)
        {
            m_targetReticle.gameObject.SetActive(false);
            // The reticle is dropped to local height 0 so it lies at the unit's base.
            m_targetReticle.transform.SetLocalY(0f);
        }
        m_mainCollider = GetComponent<BoxCollider>();
        DebugUtils.Assert(m_mainCollider != null, "must have main BoxCollider");

        m_enemies = new List<CombatUnit>();

        // Line-of-sight rays ignore these six layers, so objects on them can neither block nor
        // satisfy a scan. The bullet reflector set up in Init is on one of these layers.
        m_scanEnemiesIgnoreMask =
            ~(1 << LayerMask.NameToLayer(UIPaths.LayerBulletReflector) |
              1 << LayerMask.NameToLayer(UIPaths.LayerMines) |
              1 << LayerMask.NameToLayer(UIPaths.LayerAmmo) |
              1 << LayerMask.NameToLayer(UIPaths.LayerAmmoVehCollide) |
              1 << LayerMask.NameToLayer(UIPaths.LayerMapCollider) |
              1 << LayerMask.NameToLayer(UIPaths.LayerDefault));

        // Pool id for damage arcs, fetched once here so AddDamageArc can take objects straight
        // from the pool.
        m_damageArc_ID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(null, UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatDamageArc);

        // Only the first unit to wake creates each shared range object; every later unit reuses
        // the instance stored on CombatUnitManager.
        if (SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange == null)
        {
            GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatUnitRange, Vector3.zero, Quaternion.identity);
            SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange = go.GetComponent<CombatUnitRange>();
            DebugUtils.Assert(SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange != null, "must have main CombatUnitRange");
        }

        if (SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange == null)
        {
            GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatUnitRange, Vector3.zero, Quaternion.identity);
            SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange = go.GetComponent<CombatUnitRange>();
            DebugUtils.Assert(SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange != null, "must have main CombatUnitRange");
        }
    }

    /// <summary>
    /// Resets status effects and per-unit helpers. It reads m_configVehicle and Enemy, so both must
    /// already be set. Non-vehicle units and friendly vehicles become Visible at once, while enemy
    /// vehicles keep their current spawn state.
    /// </summary>
    public void Init()
    {
        if (m_configVehicle.UnitType != UnitType.Vehicle || !Enemy)
        {
            m_unitSpawnState = UnitSpawnState.Visible;
        }
        m_underEMP = false;
        m_underGasBurst = false;
        m_aimedShot = 0.0f;
        // Shield 1 leaves armor unchanged in DoDamage and makes ShieldsUp false.
        m_shield = 1.0f;

        m_targetLineID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(null, UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatTargetLine);
        m_breakableStructureLayer = LayerMask.NameToLayer(UIPaths.LayerBreakableStructure);

        if (m_selectHelper != null)
        {
            // Ring size depends on m_originalRingScale, which PostInit reads from the target
            // helper.
            m_selectHelper.transform.localScale = m_originalRingScale * m_currentRingScale * SelectHelperScale;
            m_selectHelper.transform.SetLocalY(0f);
        }

        // Units start unselected, so the select ring is hidden until ShowAsSelected(true).
        ShowAsSelected(false);

        m_prefabKillExplosion = (GameObject)Utilities.GetAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesMediumExplosion);
        DebugUtils.DevAssert(m_prefabKillExplosion != null, "must have explosion");

        // The reflector child is moved onto the reflector layer, which the scan mask built in
        // Awake skips.
        m_bulletReflector = Utilities.FindNamedChildObject(transform, UIPaths.ObjectBulletReflector);
        if (m_bulletReflector != null)
        {
            m_bulletReflector.gameObject.layer = LayerMask.NameToLayer(UIPaths.LayerBulletReflector);
        }
    }

    /// <summary>
    /// Second setup stage. It collects body renderers, picks the renderers that get an outline,
    /// builds or reuses shared helper materials, creates range and turret indicators, gathers
    /// lights and applies the starting fog-of-war visibility. Setting m_initialized here is what
    /// lets the update loops run.
    /// </summary>
    public void PostInit()
    {
        Color selectHelperColor = Enemy ? SingletonMono<ColorManager>.Instance.SelectHelperEnemy : SingletonMono<ColorManager>.Instance.SelectHelperFriendly;

        m_originalShader = Shader.Find("Raven/Vehicle-Reflective-Specular");
        DebugUtils.Assert(m_originalShader != null, "shader not found - Raven/Vehicle-Reflective-Specular");

        m_originalBumpedShader = Shader.Find("Raven/Vehicle-FresnelReflective-BumpedSpecular");
        DebugUtils.Assert(m_originalBumpedShader != null, "shader not found - Vehicle-FresnelReflective-BumpedSpecular");

        m_originalWheelShader = Shader.Find("Raven/Wheel-Mult");
        DebugUtils.Assert(m_originalWheelShader != null, "shader not found - Raven/Wheel-Mult");

        m_originalWheelBumpedShader = Shader.Find("Raven/Wheel-Bumped-Mult");
        DebugUtils.Assert(m_originalWheelBumpedShader != null, "shader not found - Raven/Wheel-Bumped-Mult");

        m_originalFresnelShader = Shader.Find("Raven/Vehicle-FresnelReflective-Specular");
        DebugUtils.Assert(m_originalFresnelShader != null, "shader not found - Raven/Vehicle-FresnelReflective-Specular");

        m_genericOutlineMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_MATERIALS + UIPaths.MaterialGenericOutline));

        // m_bodyParts collects every child renderer using one of the listed vehicle shaders.
        // ShowUnit toggles these for fog of war, and SetFlashMultiplier tints them.
        m_bodyParts = Utilities.FindChildrenWithShader(transform, m_originalShader);
        m_bodyParts.AddRange(Utilities.FindChildrenWithShader(transform, m_originalWheelShader));

        Shader wheelBumped = Shader.Find("Raven/Wheel-Bumped-Mult");
        DebugUtils.Assert(wheelBumped != null, "shader not found - Raven/Wheel-Bumped-Mult");
        m_bodyParts.AddRange(Utilities.FindChildrenWithShader(transform, wheelBumped));

        Shader shaderDiffuseHL = Shader.Find("Raven/Diffuse-HalfLambert-Mult");
        DebugUtils.Assert(shaderDiffuseHL != null, "shader not found - Raven/Diffuse-HalfLambert-Mult");
        m_bodyParts.AddRange(Utilities.FindChildrenWithShader(transform, shaderDiffuseHL));

        Shader shaderDiffuseHLEnemy = Shader.Find("Raven/Diffuse-HalfLambert-Mult-Enemy");
        DebugUtils.Assert(shaderDiffuseHLEnemy != null, "shader not found - Raven/Diffuse-HalfLambert-Mult-Enemy");
        m_bodyParts.AddRange(Utilities.FindChildrenWithShader(transform, shaderDiffuseHLEnemy));

        Shader fresnelReflective = Shader.Find("Raven/Vehicle-FresnelReflective-Specular");
        DebugUtils.Assert(fresnelReflective != null, "shader not found - Raven/Vehicle-FresnelReflective-Specular");
        m_bodyParts.AddRange(Utilities.FindChildrenWithShader(transform, fresnelReflective));

        Shader fresnelReflectiveBumpedSpecular = Shader.Find("Raven/Vehicle-FresnelReflective-BumpedSpecular");
        DebugUtils.Assert(fresnelReflectiveBumpedSpecular != null, "shader not found - Raven/Vehicle-FresnelReflective-BumpedSpecular");
        m_bodyParts.AddRange(Utilities.FindChildrenWithShader(transform, fresnelReflectiveBumpedSpecular));

        // Each unit takes the next value of a shared counter, so successive units get opposite
        // parity and scan on alternating physics steps, halving the scans per step.
        SingletonMono<CombatUnitManager>.Instance.EnemyScanPhase++;
        m_scanPhase = SingletonMono<CombatUnitManager>.Instance.EnemyScanPhase & 1;

        m_initialized = true;

        // Chooses the child-name prefix that marks the unit's main mesh. Vehicles use vehicle_,
        // drones drone_, bunkers try bunker_ then hq_ then fall back to vehicle_, and camps try
        // camp_, vehicle_, bunker_ and environment_ before falling back to home_. Other unit types
        // keep the empty prefix.
        string prefix = string.Empty;

        if (m_unitType == UnitType.Vehicle)
            prefix = "vehicle_";
        else if (m_unitType == UnitType.Drone)
            prefix = "drone_";
        else if (m_unitType == UnitType.ExplosiveDrone)
            prefix = "drone_";
        else if (m_unitType == UnitType.Bunker)
        {
            if (Utilities.FindChildObjectsNameStartsWith(transform, "bunker_", false).Count == 0)
            {
                if (Utilities.FindChildObjectsNameStartsWith(transform, "hq_", false).Count == 0)
                {
                    prefix = "vehicle_";
                }
                else
                {
                    prefix = "hq_";
                }
            }
            else
            {
                prefix = "bunker_";
            }
        }
        else if (m_unitType == UnitType.Camp)
        {
            if (Utilities.FindChildObjectsNameStartsWith(transform, "camp_", false).Count == 0)
            {
                if (Utilities.FindChildObjectsNameStartsWith(transform, "vehicle_", false).Count == 0)
                {
                    if (Utilities.FindChildObjectsNameStartsWith(transform, "bunker_", false).Count == 0)
                    {
                        if (Utilities.FindChildObjectsNameStartsWith(transform, "environment_", false).Count == 0)
                        {
                            prefix = "home_";
                        }
                        else
                        {
                            prefix = "environment_";
                        }
                    }
                    else
                    {
                        prefix = "bunker_";
                    }
                }
                else
                {
                    prefix = "vehicle_";
                }
            }
            else
            {
                prefix = "camp_";
            }
        }

        List<Transform> meshes = Utilities.FindChildObjectsNameStartsWith(transform, prefix, false);

        m_unitOutlineRenderers = new List<Renderer>();

        // Outline renderers are collected only when exactly one child matches the prefix, and only
        // those whose shared material uses one of the five remembered shaders. Otherwise the list
        // stays empty and the dev assert below reports it.
        if (meshes != null && meshes.Count == 1)
        {
            Renderer[] rends = meshes[0].gameObject.GetComponentsInChildren<Renderer>();

            foreach (Renderer rend in rends)
            {
                if (rend.sharedMaterial != null)
                {
                    if (rend.sharedMaterial.shader.name.Equals(m_originalShader.name) ||
                        rend.sharedMaterial.shader.name.Equals(m_originalBumpedShader.name) ||
                        rend.sharedMaterial.shader.name.Equals(m_originalFresnelShader.name) ||
                        rend.sharedMaterial.shader.name.Equals(m_originalWheelShader.name) ||
                        rend.sharedMaterial.shader.name.Equals(m_originalWheelBumpedShader.name))
                    {
                        m_unitOutlineRenderers.Add(rend);
                    }
                }
                else
                {
                    Debug.LogWarning("sharedMaterial is null: " + name + " / " + rend.name);
                }
            }
        }

        DebugUtils.DevAssert(m_unitOutlineRenderers.Count > 0, "unit mesh not found " + name);

        if (m_targetHelper != null)
        {
            // The helper's authored scale is the base that all later ring scaling multiplies.
            m_originalRingScale = m_targetHelper.transform.localScale;
            m_targetHelper.transform.SetLocalY(0f);

            Renderer rendererTH = m_targetHelper.GetComponent<Renderer>();

            Material[] m;

            // Target helper materials are cached per side on CombatUnitManager: the first unit of
            // a side builds the pair of ring material and shadow material, and every later unit on
            // that side gets the same array.
            if (Enemy)
            {
                m = SingletonMono<CombatUnitManager>.Instance.EnemyTargetHelperMat;
            }
            else
            {
                m = SingletonMono<CombatUnitManager>.Instance.FriendlyTargetHelperMat;
            }

            // For the first unit of a side, enemies copy the helper's own first material and
            // friendlies load a separate one. Both take the select ring's texture when one exists
            // and are tinted with the side's colour.
            if (m == null)
            {
                m = new Material[2];

                if (Enemy)
                {
                    m[0] = new Material(rendererTH.sharedMaterials[0]);
                }
                else
                {
                    m[0] = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialFriendlyHelper));
                }

                m[1] = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialVehicleShadow));

                if (m_selectHelper != null)
                {
                    m[0].SetTexture("_MainTex", m_selectHelper.sharedMaterial.GetTexture("_MainTex"));
                }

                m[0].SetColor("_Color", selectHelperColor);

                if (Enemy)
                {
                    SingletonMono<CombatUnitManager>.Instance.EnemyTargetHelperMat = m;
                }
                else
                {
                    SingletonMono<CombatUnitManager>.Instance.FriendlyTargetHelperMat = m;
                }
            }

            rendererTH.materials = m;
        }

        // Enemies, bunkers and camps are never selected, so their select ring is removed outright.
        if (Enemy || m_unitType == UnitType.Bunker || m_unitType == UnitType.Camp)
        {
            if (m_selectHelper != null)
            {
                Destroy(m_selectHelper.gameObject);
            }
        }

        // HQ units swap the ring texture through Renderer.material, which gives this renderer its
        // own material instance and leaves the shared per-side array untouched.
        if (this.ConfigVehicle.Class == VehicleClass.Hq)
        {
            Texture tex = (Texture)Utilities.GetAsset(UIPaths.COMBAT_UI_TEXTURES + UIPaths.HelperHQ);

            if (m_targetHelper != null)
            {
                m_targetHelper.GetComponent<Renderer>().material.SetTexture("_MainTex", tex);
            }
        }

        // FriendlySelectHelper
        if (!Enemy && m_selectHelper != null)
        {
            // All friendly select rings share one tinted material cached on the manager; the first
            // friendly unit creates it.
            Material m = SingletonMono<CombatUnitManager>.Instance.FriendlySelectHelperMat;
            if (m == null)
            {
                m = new Material(m_selectHelper.GetComponent<Renderer>().sharedMaterial);
                m.SetColor("_Color", selectHelperColor);
                SingletonMono<CombatUnitManager>.Instance.FriendlySelectHelperMat = m;
            }

            m_selectHelper.GetComponent<Renderer>().material = m;
        }

        if (!Enemy && m_targetReticle != null)
        {
            Material m = SingletonMono<CombatUnitManager>.Instance.FriendlyTargetReticleMat;
            if (m == null)
            {
                m = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialFriendlyReticle));
                SingletonMono<CombatUnitManager>.Instance.FriendlyTargetReticleMat = m;
            }

            m_targetReticle.gameObject.GetComponent<Renderer>().material = m;
            // Friendly reticles are drawn 1.3 times larger than authored.
            m_targetReticle.transform.localScale *= 1.3f;
        }

        // Builds forward and reverse brake-light materials from the first brake light's material,
        // tinted dark red and full red. The manager holds a single pair, so each call here
        // replaces it.
        if (m_brakelights != null && m_brakelights.Count > 0)
        {
            SingletonMono<CombatUnitManager>.Instance.BrakelightForwardMat = new Material(m_brakelights[0].GetComponent<Renderer>().sharedMaterial);
            SingletonMono<CombatUnitManager>.Instance.BrakelightReverseMat = new Material(m_brakelights[0].GetComponent<Renderer>().sharedMaterial);

            SingletonMono<CombatUnitManager>.Instance.BrakelightForwardMat.SetColor("_TintColor", sm_blColorForward);
            SingletonMono<CombatUnitManager>.Instance.BrakelightReverseMat.SetColor("_TintColor", sm_blColorReverse);
        }

        // Drones of both kinds hide the select ring; plain drones also hide the target ring below.
        if (m_unitType == UnitType.Drone || m_unitType == UnitType.ExplosiveDrone)
        {
            if (m_selectHelper != null)
            {
                m_selectHelper.enabled = false;
            }
        }

        if (m_unitType == UnitType.Drone)
        {
            if (m_targetHelper != null)
            {
                m_targetHelper.enabled = false;
            }
        }

        // Vehicles and bunkers get a range entry from their side's shared CombatUnitRange. Other
        // types have none, so Update and KillPart1 skip range work for them.
        if (Type == UnitType.Vehicle || Type == UnitType.Bunker)
        {
            if (Enemy)
            {
                m_unitRange = SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange.CreateRange();
            }
            else
            {
                m_unitRange = SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange.CreateRange();
            }
        }

        // cleanup drone locator
        if (m_locator != null && m_unitType == UnitType.Vehicle)
        {
            // Vehicles drop their locator child; other unit types keep it until KillPart1 destroys
            // it.
            Destroy(m_locator.gameObject);
            m_locator = null;
        }

        // A turret indicator is made only when the primary weapon has a turret and a target ring
        // exists to anchor it. Update then keeps it aligned with the turret.
        if (m_primaryWeapon != null && m_primaryWeapon.Turret != null && m_targetHelper != null)
        {
            m_turretIndicator = Utilities.InstantiateDynamicAsset(Enemy ? UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatTurretIndicatorEnemy : UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatTurretIndicatorFriendly, m_targetHelper.transform.position, m_primaryWeapon.Turret.transform.rotation);
        }

        // Starts every unit with the thin default outline that the Cancel methods also restore.
        SetUnitOutline(false, DefualtOutlineColor);

        if (Enemy)
        {
            // Enemies start visible for the full timer when the map has no fog of war or their
            // position is already uncovered. Otherwise the timer stays at 0 and they start hidden.
            if (!SingletonMono<CombatBuilder>.Instance.MapSetup.FOW || SingletonMono<CombatUnitManager>.Instance.FOW.GetFOWVisible(transform.position))
            {
                m_fowVisibleTimer = FOWVisibleDuration;
            }
        }

        // Brake lights are appended to the headlight list so SetLights switches them together with
        // the headlights; turn lights stay separate so they can blink.
        m_headlights = Utilities.FindNamedChildObjects(transform, UIPaths.ObjecHeadlight, false);
        m_brakelights = Utilities.FindNamedChildObjects(transform, UIPaths.ObjectBrakelight, false);
        m_headlights.AddRange(m_brakelights);
        m_turnlights = Utilities.FindNamedChildObjects(transform, UIPaths.ObjectTurnlight, false);

        Utilities.SetLayerRecursively(m_headlights, UIPaths.LayerVehicle);
        Utilities.SetLayerRecursively(m_brakelights, UIPaths.LayerVehicle);
        Utilities.SetLayerRecursively(m_turnlights, UIPaths.LayerVehicle);

        // Headlights on and turn lights not flashing is the normal state that EMP and stun
        // recovery return to.
        SetLights(true, false);

        // Hides the body renderers of enemies still under fog. m_wasFOWVisible is the baseline
        // FixedUpdate compares against to spot changes.
        ShowUnit(FOWVisible);
        m_wasFOWVisible = FOWVisible;
    }

    /// <summary>
    /// For friendly vehicles that are not HQ or Defence class and whose persistent state has
    /// TrueHealth 0, the battle starts with health lowered by OriginalHealth × (1 −
    /// VehicleRepairHealthPenalty) and the unit is marked damaged. For example, 200 health and a
    /// penalty value of 0.75 remove 50. Spreadsheet server mode skips this.
    /// </summary>
    public void SetInitialDamage()
    {
        if (!Enemy && this.ConfigVehicle.UnitType == UnitType.Vehicle &&
            this.ConfigVehicle.Class != VehicleClass.Hq && this.ConfigVehicle.Class != VehicleClass.Defence &&
            SingletonMonoPersistent<GameApplication>.Instance.ServerMode != ServerMode.SpreadSheet &&
            this.StateVehicle != null && this.StateVehicle.TrueHealth == 0)
        {
            m_health -= OriginalHealth * (1.0f - ConfigConsts.Inst.VehicleRepairHealthPenalty);
            m_damagedVehicle = true;
        }
    }

    /// <summary>
    /// Draws both shared range renderers at most once per frame. The first initialized unit to
    /// reach LateUpdate after an Update cleared UnitRangesDrawn draws them and sets the flag again.
    /// The enemy range object stays active only when its Draw returns true.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (!m_initialized)
        {
            return;
        }

        if (!SingletonMono<CombatUnitManager>.Instance.UnitRangesDrawn)
        {
            SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange.Draw(false);
            bool result = SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange.Draw(true);
            SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange.gameObject.SetActive(result);
            SingletonMono<CombatUnitManager>.Instance.UnitRangesDrawn = true;
        }
    }

    protected virtual void Update()
    {
        if (!m_initialized)
        {
            return;
        }

        // Refreshes the cached position and flat direction first, so the rest of the frame reads
        // current values.
        UpdatePosDir();

        if (Type == UnitType.Vehicle || Type == UnitType.Bunker)
        {
            if (m_unitRange != null)
            {
                // Half-sine pulse over the flash duration: 0 at the start, 1 at 0.5 s and 0 again
                // at 1 s. Outside that window the flash is 0.
                if (Time.time < m_unitRangeFlashTime + UnitRangeFlashDuration)
                {
                    m_unitRangeFlash = Mathf.Lerp(0f, 1f, Mathf.Sin((Time.time - m_unitRangeFlashTime) / UnitRangeFlashDuration * Mathf.PI));
                }
                else
                {
                    m_unitRangeFlash = 0f;
                }

                if (Enemy)
                {
                    // Enemy ranges show while the game is paused or for 1.5 s after
                    // ShowEnemyUnitRange. They show only for Visible units that fog of war has
                    // uncovered; otherwise the entry is updated as hidden.
                    bool show = Time.time < m_unitRangeShowEnemyTime;

                    if ((Utilities.Paused || show) && m_unitSpawnState == UnitSpawnState.Visible && FOWVisible)
                    {
                        SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange.UpdateRange(m_unitRange, transform.position, m_attackRange, show, (UnState == UnitState.Alive) && !SingletonMono<CombatInput>.Instance.TargetMode, 0f);
                    }
                    else
                    {
                        SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange.UpdateRange(m_unitRange, transform.position, m_attackRange, false, false, 0f);
                    }
                }
                else
                {
                    // A friendly range is shown for the selected vehicle. While both the global
                    // target mode and this unit's target mode are on, the ability radius replaces
                    // the attack range and the range is always shown.
                    var show = Type == UnitType.Vehicle && SingletonMono<CombatInput>.Instance.Selected == (CombatVehicle)this;

                    if (SingletonMono<CombatInput>.Instance.TargetMode && TargetMode)
                    {
                        SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange.UpdateRange(m_unitRange, transform.position, ((CombatVehicle)this).AbilityRadius, true, UnState == UnitState.Alive, m_unitRangeFlash);
                    }
                    else
                    {
                        SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange.UpdateRange(m_unitRange, transform.position, m_attackRange, show, (UnState == UnitState.Alive) && !SingletonMono<CombatInput>.Instance.TargetMode, m_unitRangeFlash);
                    }
                }

                // Clearing the flag makes LateUpdate redraw the shared ranges this frame.
                SingletonMono<CombatUnitManager>.Instance.UnitRangesDrawn = false;
            }
        }

        // select / target helpers
        if (m_targetHelper != null || m_selectHelper != null)
        {
            float ringScale = m_currentRingScale;

            // While growing, the current scale rises 5% per frame until it passes the target. The
            // target then drops back to 1, so the ring shrinks 1% per frame and never goes below
            // the target. From 1 toward 1.4 the rise takes 7 frames (1.05^7 ≈ 1.41).
            if (m_targetRingScale > m_currentRingScale)
            {
                m_currentRingScale *= 1.05f;

                if (m_currentRingScale > m_targetRingScale)
                {
                    m_targetRingScale = 1f;
                }
            }
            else if (m_targetRingScale < m_currentRingScale)
            {
                m_currentRingScale = Mathf.Max(m_targetRingScale, m_currentRingScale * 0.99f);
            }

            if (ringScale != m_currentRingScale)
            {
                // Drawn size is the inverse of the animated value, so a pulse to 1.4 shows the
                // ring at about 71% of its authored size.
                float ringScaleVis = 1f / m_currentRingScale;

                if (m_targetHelper != null)
                {
                    m_targetHelper.transform.localScale = m_originalRingScale * ringScaleVis;
                }

                if (m_selectHelper != null)
                {
                    m_selectHelper.transform.localScale = m_originalRingScale * ringScaleVis * SelectHelperScale;
                }
            }
        }

        // Smoke and fire effects sit 4 units above the collider centre and are rotated -90° about
        // x each frame, whatever the unit's own rotation.
        Vector3 smokePos = UnitCenter;
        smokePos.y += 4.0f;

        if (m_vsSmokeGO != null)
        {
            m_vsSmokeGO.transform.position = smokePos;
            m_vsSmokeGO.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
        }

        if (m_vsFireGO != null)
        {
            m_vsFireGO.transform.position = smokePos;
            m_vsFireGO.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
        }

        if (m_targetReticle != null)
        {
            // An active ability target mode forces the reticle on and overrides every other rule.
            if (m_abilityWeaponTarget > 0)
            {
                m_targetReticle.gameObject.SetActive(true);
            }
            else
            {
                bool showReticle = false;

                if (Utilities.Paused)
                {
                    showReticle = m_showTargetReticle;
                }

                // The ShowTargetReticle request is honoured only while paused, whereas the
                // tutorial flag blinks in any state. With neither, the reticle just mirrors
                // m_targetMode.
                if (showReticle || m_showTutorialTargetReticle)
                {
                    float intervalReticle = m_showTutorialTargetReticle ? 2f : 1f;
                    // Blinks on the first half of each interval of 3 × unscaled time. A 1 s
                    // interval gives 1/6 s on and 1/6 s off; the tutorial's 2 s interval gives 1/3
                    // s each.
                    m_targetReticle.gameObject.SetActive(((3f * Time.unscaledTime) % intervalReticle < (intervalReticle / 2f)) ? true : false);
                }
                else
                {
                    m_targetReticle.gameObject.SetActive(m_targetMode);
                }
            }
        }

        if (m_turnlightsFlashing)
        {
            // Lights are on during odd 0.35 s slots of unscaled time, and never while the unit is
            // hidden by fog.
            bool on = FOWVisible && ((((int)(Time.unscaledTime / TurnlightsBlinkInterval) & 1) == 0) ? false : true);

            foreach (Transform t in m_turnlights)
            {
                t.gameObject.SetActive(on);
            }
        }

        if (m_turretIndicator != null && m_targetHelper != null && m_primaryWeapon != null)
        {
            m_turretIndicator.transform.position = m_targetHelper.transform.position;
            m_turretIndicator.transform.localRotation = m_primaryWeapon.Turret.transform.rotation;
            // Keeps the indicator on the ring and turned with the turret; its length follows the
            // same inverse ring scale as the helpers.
            m_turretIndicator.transform.localScale = new Vector3(1.8f, 1f, m_originalRingScale.z * (1f / m_currentRingScale) * TurretIndicatorMeshRadius);
        }
    }

    protected virtual void FixedUpdate()
    {
        if (!m_initialized)
        {
            return;
        }

        // Exponential smoothing toward current health. With a 0.02 s fixed step the factor is 0.2,
        // so a drop from 1.0 to 0.5 shows 0.9, then 0.82, and so on. A fixed step above 0.1 s
        // would push the factor past 1.
        float normalizedHealthAnimatedLerpAmount = Time.fixedDeltaTime * 10f;
        m_normalizedHealthAnimated = (NormalizedHealth * normalizedHealthAnimatedLerpAmount) + (m_normalizedHealthAnimated * (1f - normalizedHealthAnimatedLerpAmount));

        // When the EMP ends, lights come back only if no stun is still holding them off.
        if (m_underEMP)
        {
            if (Time.time > m_underEMPTime)
            {
                m_underEMP = false;

                if (!m_stunned)
                {
                    SetLights(true, false);
                }
            }
        }

        // Gas damage is still applied in the step in which the effect expires, because the tick
        // check sits inside the same block.
        if (m_underGasBurst)
        {
            if (Time.time > m_underGasBurstTime)
            {
                m_underGasBurst = false;
            }

            if (UnState == UnitState.Alive && Time.time > m_underGasBurstNextDmgTime)
            {
                // Each tick goes through SimpleDamage with the stored force, so invulnerability
                // toggles, Defence class and combat state are checked there.
                SimpleDamage(m_underGasBurstEffect);
                m_underGasBurstNextDmgTime = Time.time + 1.0f;
            }
        }

        // After the stun end time, the slowdown is pushed up to at least 1. When it lands exactly
        // on 1 the stun flag clears and lights return unless an EMP is active.
        if (Time.time > m_stunEnd && m_stunSlowdown < 1f)
        {
            m_stunSlowdown = Mathf.Max(1f, m_stunSlowdown + 0.2f * Time.deltaTime);
            if (m_stunned && m_stunSlowdown == 1f)
            {
                m_stunned = false;

                if (!m_underEMP)
                {
                    SetLights(true, false);
                }
            }
        }

        // Scans only on this unit's parity, so half of the units scan on each physics step.
        // Explosive drones and camps never scan, so their target lists stay empty.
        if ((m_scanPhase & 1) == 0 && m_unitType != UnitType.ExplosiveDrone && m_unitType != UnitType.Camp)
        {
            ScanEnemies();
        }

        m_scanPhase ^= 1;

        DebugUtils.DevAssert(SingletonMono<CombatUnitManager>.Instance.FOW != null, "FOW must be built before vehicles");
        // The dev assert just above requires the fog-of-war map to exist before any unit runs
        // FixedUpdate.
        UpdateFOW();

        // Only enemies on fog-of-war maps count their timer down. When visibility flips, body
        // renderers and lights are refreshed to match.
        if (Enemy && SingletonMono<CombatBuilder>.Instance.MapSetup.FOW)
        {
            m_fowVisibleTimer -= Time.fixedDeltaTime;

            if (m_wasFOWVisible != FOWVisible)
            {
                ShowUnit(FOWVisible);
                SetLights(m_headlightsEnabled, m_turnlightsFlashing);
                m_wasFOWVisible = FOWVisible;
            }
        }

        if (m_targetHelper != null && Enemy)
        {
            // An enemy's target ring is shown only while fog of war uncovers it and it is alive.
            m_targetHelper.enabled = FOWVisible ? (UnState != UnitState.Killed ? true : false) : false;
        }

        // Set the turretIndicator to the current FOW state
        if (m_turretIndicator != null && Enemy)
        {
            // Only while alive; KillPart1 hides the indicator for good.
            if (UnState == UnitState.Alive)
            {
                m_turretIndicator.SetActive(FOWVisible);
            }
        }

        if (m_recentAttacker != null)
        {
            // An attacker is forgotten after AIRecentAttackTime without a new hit, which ends
            // UnderAttack and the AITestHit bonus.
            if ((Time.time - m_lastAttackTime) > ConfigData.Inst.Consts.AIRecentAttackTime)
            {
                m_recentAttacker = null;
            }
        }
    }

    /// <summary>
    /// Calls RemoveFOW for a live, Visible unit only during the first 0.8 s after a trigger.
    /// Friendly units never fade, so they call it on every physics step.
    /// </summary>
    public void UpdateFOW()
    {
        if (FOWVisible && UnState != UnitState.Killed && m_unitSpawnState == UnitSpawnState.Visible)
        {
            if (!FOWVisibleFading)
            {
                SingletonMono<CombatUnitManager>.Instance.FOW.RemoveFOW(this);
            }
        }
    }

    /// <summary>
    /// Rebuilds m_enemies and m_closestEnemy from the opposite side's unit list and picks
    /// m_closestValidEnemy. Any unit between the weapon's minimum range and the attack range (at
    /// least 1) makes both units fog-of-war visible. It counts as valid only if the weapon needs no
    /// direct aim or a ray reaches it. Friendlies choose the nearest valid enemy and enemies the
    /// highest AITestHit score.
    /// </summary>
    void ScanEnemies()
    {
        List<CombatUnit> enemies = Enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;

        float rangeMax = Mathf.Max(m_attackRange, 1.0f);
        float rangeMin = m_primaryWeapon == null ? 0f : m_primaryWeapon.ConfigWeapon.MinAttackRange;

        float closestEnemyDist = float.MaxValue;
        float closestValidEnemyDist = float.MaxValue;

        float hitValueMax = float.MinValue;

        CombatUnit closestValidEnemy = null;

        bool preferredInRange = false;
        bool preferredValid = false;

        float hitValue = 0f;

        m_enemies.Clear();
        m_closestEnemy = null;

        for (int i = 0; i < enemies.Count; i++)
        {
            CombatUnit enemy = enemies[i];

            Vector3 enemyPos = enemy.UnitCenter;

            // XZ distance from the turret or the unit top to the enemy's centre, taken before the
            // skip checks below.
            float dist = ScanEnemyPosition.XZDistance(enemyPos);

            if (enemy.UnState == UnitState.Killed || enemy.m_unitSpawnState != UnitSpawnState.Visible)
            {
                continue;
            }

            if (enemy.ConfigVehicle.Class == VehicleClass.Defence)
            {
                continue;
            }

            // Artillery and grenade weapons never consider drones.
            if (enemy.Type == UnitType.Drone && m_primaryWeapon != null && (m_primaryWeapon.ConfigWeapon.Type == WeaponType.Artillery || m_primaryWeapon.ConfigWeapon.Type == WeaponType.Grenade))
            {
                continue;
            }

            if (dist < closestEnemyDist)
            {
                closestEnemyDist = dist;
                m_closestEnemy = enemy;
            }

            // The preferred target counts as in reach up to rangeMax ×
            // PreferredTargetDistanceFactor, which can differ from the attack range used for
            // validity.
            if (m_preferredTarget != null && enemy == m_preferredTarget && dist < rangeMax * ConfigData.Inst.Consts.PreferredTargetDistanceFactor)
            {
                preferredInRange = true;
            }

            if (dist > rangeMin && dist < rangeMax)
            {
                // Being in range reveals both units through fog of war, even when the ray check
                // below then fails.
                TriggerFOWVisible();
                enemy.TriggerFOWVisible();

                if (m_primaryWeapon == null || !m_primaryWeapon.ConfigWeapon.TurretDirectAim || RaycastToEnemy(ScanEnemyPosition + Vector3.up * 1f, enemy.UnitTop, enemy, true))
                {
                    m_enemies.Add(enemy);

                    // A valid preferred target ends the scan early, so units later in the list are
                    // neither added to m_enemies nor checked as closest.
                    if (m_preferredTarget != null && enemy == m_preferredTarget)
                    {
                        preferredValid = true;
                        break;
                    }

                    if (Enemy && PrimaryWeapon != null && PrimaryWeapon.ConfigWeapon != null)
                    {
                        hitValue = AITestHit(enemy, dist, rangeMax);
                    }

                    // hitValueMax starts at float.MinValue, so for enemies the first valid unit
                    // always wins before any comparison; friendlies compare distance only.
                    if ((!Enemy && dist < closestValidEnemyDist) || (Enemy && hitValue > hitValueMax))
                    {
                        closestValidEnemyDist = dist;
                        closestValidEnemy = enemy;
                        hitValueMax = hitValue;
                    }
                }
            }
        }

        // A preferred target in reach overrides everything: it is kept when valid, and the choice
        // becomes null when it is only close. Otherwise the current choice is replaced only when
        // it is gone, killed, no longer in m_enemies, or older than UpdateClosestEnemyInterval, so
        // targets do not switch on every scan.
        if (preferredInRange)
        {
            m_closestValidEnemy = preferredValid ? m_preferredTarget : null;
            m_closestValidEnemyUpdateTime = Time.time;
        }
        else if (m_closestValidEnemy == null || m_closestValidEnemy.UnState == UnitState.Killed || !IsValidEnemy(m_closestValidEnemy) || (Time.time - m_closestValidEnemyUpdateTime) > ConfigData.Inst.Consts.UpdateClosestEnemyInterval)
        {
            m_preferredTarget = null;

            // Friendly units other than drones draw a target line whenever the chosen target
            // changes to a new non-null unit.
            if (!Enemy && (m_closestValidEnemy != closestValidEnemy) && (closestValidEnemy != null) && m_unitType != UnitType.Drone)
            {
                ShowTargetLine(closestValidEnemy, false);
            }

            m_closestValidEnemy = closestValidEnemy;
            m_closestValidEnemyUpdateTime = Time.time;
        }
    }

    /// <summary>
    /// Scores how worthwhile an enemy is for the AI. It starts from the damage a test hit would
    /// deal, lowers it for long artillery or grenade shots and for turrets facing away, and raises
    /// it for the unit that attacked last.
    /// </summary>
    float AITestHit(CombatUnit enemy, float dist, float rangeMax)
    {
        float oval = 0f;

        if (PrimaryWeapon != null)
        {
            oval = enemy.TestHit(PrimaryWeapon.ConfigWeapon, AimedShot, this);

            if (PrimaryWeapon.ConfigWeapon.Type == WeaponType.Artillery || PrimaryWeapon.ConfigWeapon.Type == WeaponType.Grenade)
            {
                // Linear falloff down to two thirds at full range: dist 0 keeps 1.0, and dist 60
                // of 90 gives 1 - 0.667/3 ≈ 0.78.
                float distFactor = 1.0f - dist / rangeMax / 3.0f;
                oval *= distFactor;
            }

            if (PrimaryWeapon.Turret != null)
            {
                Vector3 targetDir = (enemy.UnitCenter - PrimaryWeapon.Turret.position).x0z().normalized;
                float angleA = Vector3.Angle(PrimaryWeapon.Turret.transform.forward.x0z().normalized, targetDir);
                // Only the angle beyond the weapon's horizontal firing arc counts against the
                // enemy.
                angleA = Mathf.Max(0, angleA - PrimaryWeapon.ConfigWeapon.FiringAngleH);

                float angleFactorA = 1f - (angleA / 180f);
                float toTargetSpeedF = Mathf.Min(1f, PrimaryWeapon.ConfigWeapon.TurretSpeed / 100f);

                // The angle counts for one sixth and turret speed for five sixths. With 90° beyond
                // the arc and TurretSpeed 50 the factor is 0.5/6 + 5/6 × 0.5 = 0.5.
                oval = oval * (angleFactorA / 6f + (5f / 6f) * toTargetSpeedF);
            }
        }

        if (RecentAttacker != null && RecentAttacker == enemy)
        {
            oval *= 1.2f;
        }

        // When the last attacker is being scored and the current weapon target is an HQ, the
        // attacker gets the maximum score, so the AI turns from the HQ to whoever is shooting at
        // it.
        if (RecentAttacker != null && RecentAttacker == enemy && WeaponTarget != null && WeaponTarget.ConfigVehicle.Class == VehicleClass.Hq)
        {
            oval = float.MaxValue;
        }

        return oval;
    }

    // ui
    private int m_targetLineID = -1;

    /// <summary>
    /// With a null enemy it falls back to the current valid target, then to the preferred target.
    /// Any existing line is ended first, so at most one line per unit is shown, and nothing is
    /// drawn without a primary weapon.
    /// </summary>
    public void ShowTargetLine(CombatUnit enemy, bool immediate)
    {
        if (enemy == null)
        {
            enemy = (m_closestValidEnemy == null) ? m_preferredTarget : m_closestValidEnemy;
        }

        if (enemy != null && m_primaryWeapon != null)
        {
            if (m_targetLine != null)
                m_targetLine.SuddenDeath();

            GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(m_targetLineID);
            m_targetLine = go.GetComponent<CombatTargetLine>();

            // Line colour is the gradient at penetration over armor, clamped to 0..1. For example,
            // penetration 40 against armor 80 gives 0.5.
            if (m_targetLine != null)
                m_targetLine.Init(this, enemy, m_targetLineID, immediate, SingletonMono<ColorManager>.Instance.TargetLineGradient.Evaluate(Mathf.Clamp01(CombatDriverStats.GetWeaponPenetration(this, m_primaryWeapon.ConfigWeapon) * m_penetrationIncrease / CombatDriverStats.GetVehicleArmor(enemy))));
        }
    }

    /// <summary>
    /// Resets every enemy's show time, then gives only this unit 1.5 s, so just one enemy range is
    /// shown at a time. Only enemies read this time in Update.
    /// </summary>
    public void ShowEnemyUnitRange()
    {
        foreach (CombatUnit unit in SingletonMono<CombatUnitManager>.Instance.EnemyUnits)
        {
            unit.UnitRangeShowEnemyTime = float.MinValue;
        }

        m_unitRangeShowEnemyTime = Time.time + 1.5f;
    }

    /// <summary>
    /// Casts from our position to the enemy and succeeds only if the first hit belongs to the
    /// enemy's rigidbody. With autoHeight it retries up to 10 times, each 1 unit higher, while the
    /// ray hits no rigidbody or our own. A hit on another rigidbody stops the retries.
    /// </summary>
    protected bool RaycastToEnemy(Vector3 ourPos, Vector3 enemyPos, CombatUnit enemy, bool autoHeight = false)
    {
        RaycastHit hit;
        bool result = false;

        for (int i = 0; i < 10; i++)
        {
            Vector3 rayStart = ourPos + Vector3.up * i;
            result = Physics.Raycast(rayStart, enemyPos - rayStart, out hit, float.PositiveInfinity, m_scanEnemiesIgnoreMask) && hit.rigidbody != null && hit.rigidbody.gameObject == enemy.gameObject;

            if (result || !autoHeight)
            {
                break;
            }

            // blocked by something other than ourselves
            if (hit.rigidbody != null && hit.rigidbody.gameObject != gameObject)
            {
                break;
            }
        }

        return result;
    }

    public bool IsValidEnemy(CombatUnit enemy)
    {
        // Membership in the list from the last scan, so a unit is valid only as of its most recent
        // ScanEnemies.
        return m_enemies.Find(e => e == enemy) != null;
    }

    public virtual void ShowAsSelected(bool show)
    {
        if (m_selectHelper != null)
        {
            m_selectHelper.enabled = show;
        }
    }

    // scanning the enemies
    readonly Color DefualtOutlineColor = new Color(0.1f, 0.1f, 0.10f);
    private List<CombatUnit> m_enemies;  // enemies in range
    private CombatUnit m_closestEnemy;
    private CombatUnit m_closestValidEnemy;
    /// <summary>
    /// Time fields start at the lowest float so every "time since" test treats the event as long
    /// past.
    /// </summary>
    float m_closestValidEnemyUpdateTime = -float.MaxValue;
    int m_scanEnemiesIgnoreMask;
    /// <summary>
    /// 1 means no slowdown; Stun lowers it down to StunLimit and FixedUpdate restores it.
    /// </summary>
    float m_stunSlowdown = 1.0f;
    float m_stunEnd = -float.MaxValue;
    float m_unitRangeFlashTime = -float.MaxValue;
    float m_unitRangeShowEnemyTime = -float.MaxValue;
    /// <summary>
    /// Parity bit, toggled each physics step; scans run when it is 0.
    /// </summary>
    int m_scanPhase;

    bool m_initialized;
    public bool TargetMode { get { return m_targetMode; } }
    protected bool m_targetMode;

    protected List<Transform> m_bodyParts;
    bool m_turnlightsFlashing;
    protected bool m_headlightsEnabled = true;

    CombatUnitRange.UnitRange m_unitRange;
    float m_unitRangeFlash;
    /// <summary>
    /// Target picked by SelectTarget. ScanEnemies keeps it while it is in reach and clears it when
    /// it chooses a new target.
    /// </summary>
    CombatUnit m_preferredTarget;
    GameObject m_turretIndicator;
    bool m_wasFOWVisible;
    /// <summary>
    /// Seconds of fog-of-war visibility left for an enemy; FOWVisible is true while it is above 0.
    /// </summary>
    protected float m_fowVisibleTimer;

    public List<CombatUnit> Enemies
    {
        get
        {
            return m_enemies;
        }
    }

    public CombatUnit ClosestEnemy
    {
        get
        {
            return m_closestEnemy;
        }
    }

    public float ClosestEnemyDistance
    {
        get
        {
            // Measured between transforms on the XZ plane, not from the scan point used to choose
            // the enemy, so it can differ from the scan distance.
            return (m_closestEnemy == null) ? float.MaxValue : transform.position.XZDistance(m_closestEnemy.transform.position);
        }
    }

    public CombatUnit ClosestValidEnemy
    {
        get
        {
            return m_closestValidEnemy;
        }
    }

    public CAIMain.GroupType AIGroup
    {
        get
        {
            return m_aiGroup;
        }
        set
        {
            m_aiGroup = value;
        }
    }

    public int AIGroupIdx
    {
        get
        {
            return m_aiGroupIdx;
        }
        set
        {
            m_aiGroupIdx = value;
        }
    }

    public float StunSlowdown
    {
        get
        {
            return m_stunSlowdown;
        }
    }

    protected float UnitRangeShowEnemyTime
    {
        set { m_unitRangeShowEnemyTime = value; }
    }

    Vector3 MuzzlePosition
    {
        // Falls back to the collider centre when there is no weapon or muzzle; SelectTarget
        // measures range from here.
        get { return (m_primaryWeapon != null && m_primaryWeapon.Muzzle != null) ? m_primaryWeapon.Muzzle.position : UnitCenter; }
    }

    Vector3 ScanEnemyPosition
    {
        // Falls back to the collider top when no turret location was set.
        get { return (m_turretLocation != null) ? m_turretLocation.position : UnitTop; }
    }

    public bool FOWVisible
    {
        // Friendly units are always visible; only enemies depend on the timer.
        get { return (!Enemy || m_fowVisibleTimer > 0f); }
    }

    public bool FOWVisibleFading
    {
        get { return Enemy && m_fowVisibleTimer < (FOWVisibleDuration - FOWVisibleFadeDelay); }
    }

    public void TriggerFOWVisible()
    {
        m_fowVisibleTimer = FOWVisibleDuration;
    }

    // talking
    private float m_lastTalkTime = -float.MaxValue;

    public float LastTalkTime
    {
        get { return m_lastTalkTime; }
        set { m_lastTalkTime = value; }
    }

    public List<GameObject> ParentedEffects
    {
        get { return m_parentedEffects; }
        set { m_parentedEffects = value; }
    }

    private List<GameObject> m_parentedEffects = new List<GameObject>();
    List<Renderer> m_unitOutlineRenderers;

    // layers
    Transform m_bulletReflector;
    int m_breakableStructureLayer;

    // combat
    int m_damageArc_ID;
    CombatUnit m_recentAttacker;
    float m_lastAttackTime;
    protected ConfigDriver m_configDriver;
    bool m_abilitySpawnedUnit;
    bool m_damagedVehicle;
    CombatVehicle m_droneCombatVehicle;
    GameObject m_prefabKillExplosion;
    protected GameObject m_rollerTrailer;

    public Transform BulletReflector
    {
        get { return m_bulletReflector; }
    }

    public CombatUnit RecentAttacker
    {
        get { return m_recentAttacker; }
    }

    public bool UnderAttack
    {
        get { return (m_recentAttacker != null); }
    }

    public ConfigDriver ConfigDriver
    {
        get { return m_configDriver; }
    }

    public bool AbilitySpawnedUnit
    {
        get { return m_abilitySpawnedUnit; }
        set { m_abilitySpawnedUnit = value; }
    }

    public bool DamagedVehicle
    {
        get { return m_damagedVehicle; }
    }

    // ai
    CAIMain.GroupType m_aiGroup;
    int m_aiGroupIdx;

    Shader m_originalShader;
    Shader m_originalBumpedShader;
    Shader m_originalFresnelShader;
    Shader m_originalWheelShader;
    Shader m_originalWheelBumpedShader;

    Material m_genericOutlineMaterial;

    protected List<Transform> m_headlights;
    protected List<Transform> m_brakelights;
    List<Transform> m_turnlights;
    /// <summary>
    /// Debug toggles. When on, Hit, SimpleDamage and AreaDamage leave units of that side unharmed.
    /// </summary>
    static TweakableBool sm_enemyInvulnerable = new TweakableBool("Combat.Enemy Invulnerable", false, KeyCode.Alpha2);
    static TweakableBool sm_friendlyInvulnerable = new TweakableBool("Combat.Friendly Invulnerable", false, KeyCode.Alpha1);
    /// <summary>
    /// Tints for the forward and reverse brake-light materials built in PostInit.
    /// </summary>
    static readonly Color sm_blColorForward = new Color(0.35f, 0.0f, 0.0f, 1f);
    static readonly Color sm_blColorReverse = new Color(1f, 0.0f, 0.0f, 1f);

    /// <summary>
    /// Headlights can be on only for vehicles. Turn lights are switched off here when not flashing
    /// or when hidden; while flashing, Update does the blinking. Every light is also kept dark
    /// while the unit is hidden by fog.
    /// </summary>
    public void SetLights(bool headlights, bool flashingTurnlights)
    {
        m_headlightsEnabled = (m_unitType == UnitType.Vehicle) && headlights;
        m_turnlightsFlashing = flashingTurnlights;

        if (!m_turnlightsFlashing || !FOWVisible)
        {
            foreach (Transform t in m_turnlights)
            {
                t.gameObject.SetActive(false);
            }
        }

        if (m_headlights != null)
        {
            foreach (Transform t in m_headlights)
            {
                t.gameObject.SetActive(m_headlightsEnabled && FOWVisible);
            }
        }
    }

    // misc private
    protected void SetFlashMultiplier(float multiplier)
    {
        foreach (Transform t in m_bodyParts)
        {
            Renderer rend = t.GetComponent<Renderer>();

            if (m_unitOutlineRenderers.Contains(rend) && rend.sharedMaterials.Length == 2)
            {
                rend.sharedMaterial.SetFloat("_ColorMultiplier", multiplier);
            }
            else
            {
                rend.material.SetFloat("_ColorMultiplier", multiplier);
            }
        }
    }

    /// <summary>
    /// Shows or hides the body renderers only; helpers, lights and effects are handled elsewhere.
    /// </summary>
    private void ShowUnit(bool show)
    {
        foreach (Transform t in m_bodyParts)
        {
            Renderer rend = t.GetComponent<Renderer>();
            rend.enabled = show;
        }
    }

    /// <summary>
    /// Direct-hit overload; the direction argument is not used, and it forwards as a non-area hit.
    /// </summary>
    public void Hit(ConfigWeapon configWeapon, float aimedShot, Vector3 direction, CombatUnit attacker, bool enemyAttacker, bool sureHit = false)
    {
        if (m_configVehicle.Class == VehicleClass.Defence)
        {
            return;
        }

        Hit(configWeapon, aimedShot, false, 0f, attacker, enemyAttacker, sureHit);
    }

    /// <summary>
    /// Ignores Defence-class units and, when the debug toggles are on, invulnerable sides. Area
    /// hits spread from this unit's position to all nearby units. Direct hits apply only to live
    /// units during an ongoing battle, play a hit sound when DoDamage reports a hit, and call Kill
    /// once health reaches 0.
    /// </summary>
    public void Hit(ConfigWeapon configWeapon, float aimedShot, bool areaDamage, float areaDamageDistance, CombatUnit attacker, bool enemyAttacker, bool sureHit = false)
    {
        if (m_configVehicle.Class == VehicleClass.Defence)
        {
            return;
        }

        SetAttackedBy(attacker);

        if (sm_enemyInvulnerable.Value && Enemy)
        {
            return;
        }

        if (sm_friendlyInvulnerable.Value && !Enemy)
        {
            return;
        }

        if (areaDamage)
        {
            AreaDamage(configWeapon, transform.position, CombatDriverStats.GetWeaponHitForce(attacker, configWeapon), areaDamageDistance, attacker, false, enemyAttacker, false);
        }
        else
        {
            if (UnState == UnitState.Killed)
            {
                return;
            }

            if (SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing)
            {
                // The hit counts as a rear hit when the attacker is more than 90° from the unit's
                // facing on the XZ plane; DoDamage then uses rear armor. The attacker must not be
                // null here.
                Vector3 toAttacker = attacker.transform.position - transform.position;
                bool rear = Vector3.Angle(transform.forward.x0z(), toAttacker.x0z()) > 90f;
                float damage = 0f;

                if (DoDamage(false, configWeapon, aimedShot, CombatDriverStats.GetWeaponHitForce(attacker, configWeapon), false, attacker, rear, out damage, sureHit))
                {
                    if (configWeapon.Type == WeaponType.MG || configWeapon.Type == WeaponType.MG2)
                    {
                        // Random.Range over ints excludes the upper bound, so machine-gun hits
                        // play a sound one time in four.
                        if (Random.Range(0, 4) == 0)
                        {
                            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Hit, AudioID.HitMG);
                        }
                    }
                    else if (configWeapon.Type == WeaponType.Cannon)
                    {
                        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Hit, AudioID.HitCannon);
                    }
                    else if (configWeapon.Type == WeaponType.Rocket)
                    {
                        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Hit, AudioID.HitRocket);
                    }
                }

                // The alive check makes sure Kill runs only once per unit, even after further
                // hits.
                if (Health <= 0f && m_unitState == UnitState.Alive)
                {
                    Kill();
                }
            }
        }
    }

    /// <summary>
    /// Expected damage of one hit, with no health change, icons or attacker record because test
    /// mode is on. sureHit makes the hit certain. A weapon with no hit area is treated as area
    /// damage and ignores aimedShot.
    /// </summary>
    public float TestHit(ConfigWeapon configWeapon, float aimedShot, CombatUnit attacker)
    {
        bool noHitArea = Mathf.Approximately(configWeapon.HitArea, 0f);
        float damage = 0f;
        DoDamage(true, configWeapon, noHitArea ? 0f : aimedShot, CombatDriverStats.GetWeaponHitForce(attacker, configWeapon), noHitArea, attacker, false, out damage, true);
        return damage;
    }

    /// <summary>
    /// Rolls a hit chance without applying damage; false for killed units or when the battle is not
    /// ongoing.
    /// </summary>
    public bool WillItHitUnit(ConfigWeapon configWeapon, float aimedShot, CombatUnit attacker)
    {
        if (UnState == UnitState.Killed)
        {
            return false;
        }

        if (SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing)
        {
            return WillItHit(configWeapon, aimedShot, false, attacker);
        }

        return false;
    }

    /// <summary>
    /// Damage with no weapon and no attacker. With no weapon and no area damage, penetration equals
    /// armor, so the full force times the global scale is dealt, at least 1. No damage arc or
    /// attacker record is made.
    /// </summary>
    public void SimpleDamage(float hitForce)
    {
        if (sm_enemyInvulnerable.Value && Enemy)
        {
            return;
        }

        if (sm_friendlyInvulnerable.Value && !Enemy)
        {
            return;
        }

        if (UnState == UnitState.Killed || this.ConfigVehicle.Class == VehicleClass.Defence)
        {
            return;
        }

        if (SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing)
        {
            float damage = 0f;
            DoDamage(false, null, 0f, hitForce, false, null, false, out damage, true);

            if (Health <= 0f && m_unitState == UnitState.Alive)
            {
                Kill();
            }
        }
    }

    /// <summary>
    /// Collision damage credited to an attacker. It skips the invulnerability toggles and is not a
    /// sure hit, but with no weapon the accuracy term is 1, so WillItHit succeeds for any
    /// SizeFactor from 0 to 100.
    /// </summary>
    public void DoRammingDamage(CombatUnit attacker, float hitForce)
    {
        if (UnState == UnitState.Killed || this.ConfigVehicle.Class == VehicleClass.Defence)
        {
            return;
        }

        if (SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing)
        {
            float damage = 0f;
            DoDamage(false, null, 0f, hitForce, false, attacker, false, out damage, false);

            if (Health <= 0f && m_unitState == UnitState.Alive)
            {
                Kill();
            }
        }
    }

    /// <summary>
    /// Damages every unit within the radius, scaled by the attacker's AOE multiplier. Units are
    /// skipped if killed, Defence class, on an invulnerable side, or, unless friendlyDamage, on the
    /// attacker's own side. Vehicles are also pushed away, and breakable objects within a third of
    /// the radius are blown loose.
    /// </summary>
    public static void AreaDamage(ConfigWeapon configWeapon, Vector3 position, float force, float areaDamageDistance, CombatUnit attacker, bool friendlyDamage, bool enemyAttacker, bool percentageDamage = false)
    {
        if (attacker != null)
        {
            areaDamageDistance *= attacker.AOEIncrease;
        }

        SingletonMono<CombatUnitManager>.Instance.AddBlastWave(null, position, CombatUnitManager.BlastWaveType.BlastWave, areaDamageDistance);

        foreach (CombatUnit unit in SingletonMono<CombatUnitManager>.Instance.AllUnits)
        {
            if (sm_enemyInvulnerable.Value && unit.Enemy)
            {
                continue;
            }

            if (sm_friendlyInvulnerable.Value && !unit.Enemy)
            {
                continue;
            }

            if (unit.UnState == UnitState.Killed)
            {
                continue;
            }

            if (!friendlyDamage && enemyAttacker == unit.Enemy)
            {
                continue;
            }

            if (unit.ConfigVehicle.Class == VehicleClass.Defence)
            {
                continue;
            }

            float dist = position.XZDistance(unit.transform.position);

            if (dist <= areaDamageDistance)
            {
                if (unit.Type == UnitType.Vehicle)
                {
                    // Push falls off linearly with distance and is applied 5 units above the
                    // unit's origin, which tips it as well as shoving it.
                    unit.GetComponent<Rigidbody>().AddForceAtPosition((unit.transform.position - position).normalized * ConfigConsts.Inst.AreaDamageExplosionForce * (areaDamageDistance - dist) / areaDamageDistance, unit.transform.position + Vector3.up * 5f);
                }

                if (SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing)
                {
                    Vector3 toExplosion = position - unit.transform.position;
                    // Area hits count as rear hits only when AreaDamageAlwaysFrontArmor is off and
                    // the blast lies more than 90° from the unit's facing.
                    bool rear = !ConfigData.Inst.Consts.AreaDamageAlwaysFrontArmor && Vector3.Angle(unit.transform.forward.x0z(), toExplosion.x0z()) > 90f;
                    float damage;
                    float hitForce = force;

                    if (percentageDamage)
                    {
                        // With percentageDamage, force is a fraction of the unit's config health,
                        // e.g. 0.2 × 500 = 100.
                        hitForce = force * unit.ConfigVehicle.Health;
                    }

                    // Force falls from full at the centre to force × AreaDamageFactor at the edge.
                    // With force 100, radius 10, distance 5 and a factor of 0.5, the hit force is
                    // 75.
                    unit.DoDamage(false, configWeapon, 0f, Mathf.Lerp(hitForce, hitForce * ConfigConsts.Inst.AreaDamageFactor, dist / areaDamageDistance), true, attacker, rear, out damage, false);

                    if (unit.Health <= 0f && unit.UnState == UnitState.Alive)
                    {
                        unit.Kill();
                    }
                }
            }
        }

        ExplosionForceToBreakableObjects(position, areaDamageDistance / 3f, ConfigConsts.Inst.BreakableObjectExplosionForce);
    }

    protected void AddDamageArc(CombatUnit attacker)
    {
        // Damage arcs are shown only on friendly units, pointing at the attacker.
        if (!Enemy && attacker != null)
        {
            GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(m_damageArc_ID);
            CombatDamageArc damageArc = go.GetComponent<CombatDamageArc>();
            damageArc.Init(this, attacker, m_damageArc_ID);
        }
    }

    /// <summary>
    /// Frees every breakable object within the radius: it is unparented and given gravity, drag and
    /// its collider, and its collision effect plays once. It is pushed from a point jittered by up
    /// to 2 units with an upward modifier of 10. Every freed object is destroyed after 5 s, with or
    /// without a rigidbody.
    /// </summary>
    protected static void ExplosionForceToBreakableObjects(Vector3 position, float areaDamageDistance, float force)
    {
        foreach (GameObject go in SingletonMono<CombatMain>.Instance.BreakableObjects)
        {
            if (go != null)
            {
                float dist = position.XZDistance(go.transform.position);

                if (dist <= areaDamageDistance)
                {
                    go.transform.parent = null;

                    Rigidbody rb = go.GetComponent<Rigidbody>();

                    if (rb != null)
                    {
                        rb.useGravity = true;
                        rb.drag = 0.1f;
                        rb.angularDrag = 0.1f;

                        Collider col = go.GetComponent<Collider>();
                        if (col != null)
                        {
                            col.enabled = true;
                        }

                        CombatBreakableObject bo = go.GetComponent<CombatBreakableObject>();
                        if (bo != null && !bo.Collided)
                        {
                            bo.Collided = true;
                            bo.CollisionEffect();
                        }

                        rb.AddExplosionForce(force, position + Random.insideUnitSphere * 2f, areaDamageDistance, 10f);
                    }

                    Destroy(go, 5f);
                }
            }
        }
    }

    /// <summary>
    /// Central damage path. Unless sureHit or area damage, it rolls WillItHit. Damage is force ×
    /// GlobalDamageScale × the attacker's damage multiplier, reduced when penetration is below
    /// armor and never below 1. In test mode it only reports the amount; otherwise it also
    /// subtracts health, pulses the ring, notifies HQ damage, updates smoke and fire, and shows
    /// icons, a damage arc and the attacker record.
    /// </summary>
    public virtual bool DoDamage(bool test, ConfigWeapon configWeapon, float aimedShot, float hitForce, bool areaDamage, CombatUnit attacker, bool rear, out float outDamage, bool sureHit = false)
    {
        outDamage = 0f;

        bool hit = sureHit || WillItHit(configWeapon, aimedShot, areaDamage, attacker);

        if (areaDamage || hit)
        {
            float damageIncrease = attacker == null ? 1f : attacker.DamageIncrease;
            float damage = hitForce * ConfigData.Inst.Consts.GlobalDamageScale * damageIncrease;
            float penetrationIncrease = attacker == null ? 1f : attacker.PenetrationIncrease;
            // Armor is front or rear armor times the shield multiplier.
            float armor = (rear ? CombatDriverStats.GetVehicleRearArmor(this) : CombatDriverStats.GetVehicleArmor(this)) * m_shield;
            float penetration;

            if (configWeapon == null)
            {
                // With no weapon, area damage uses the attacker's area penetration, while any
                // other hit sets penetration equal to armor so the ratio is 1.
                penetration = areaDamage ? CombatDriverStats.GetAreaDamagePenetration(attacker) * penetrationIncrease : armor;
            }
            else
            {
                penetration = CombatDriverStats.GetWeaponPenetration(attacker, configWeapon) * penetrationIncrease;
            }

            float inflicted = 0f;

            // Penetration above armor never raises damage. For example, damage 20 with penetration
            // 30 against armor 60 gives 10, and anything that rounds below 1 still deals 1.
            damage = Mathf.Max(1f, Mathf.Min(damage, penetration / armor * damage));

            if (!test)
            {
                if (this == SingletonMono<CombatUnitManager>.Instance.FriendlyHQ || this == SingletonMono<CombatUnitManager>.Instance.EnemyHQ)
                {
                    // An HQ takes DamageFactorHQ times the damage when NumUnitsAlive reports only
                    // one unit on its side.
                    damage *= SingletonMono<CombatUnitManager>.Instance.NumUnitsAlive(Enemy) == 1 ? ConfigConsts.Inst.DamageFactorHQ : 1f;
                }

                // The amount shown in the icon is capped at the remaining health, while the full
                // damage is subtracted.
                inflicted = Mathf.Clamp(damage, 0f, Health);
                // Ring pulse grows with the share of health lost, capped at 2.5. Losing 25 of 100
                // doubles the target scale, because 0.25 × 4 + 1 = 2.
                TargetRingScale = Mathf.Min(2.5f, TargetRingScale * (damage / OriginalHealth * 4f + 1f));
                m_health -= damage;

                if (this == SingletonMono<CombatUnitManager>.Instance.FriendlyHQ)
                {
                    SingletonMono<CombatUnitManager>.Instance.FriendlyHQDamage(false);
                    SingletonMono<CombatUnitManager>.Instance.Talk(this, CombatUnitManager.TalkMessage.HqDamage);
                }

                if (this == SingletonMono<CombatUnitManager>.Instance.EnemyHQ && attacker != null)
                {
                    SingletonMono<CombatUnitManager>.Instance.EnemyHQDamage(attacker, false);
                }

                UpdateDamageState();
            }

            outDamage = damage;

            if (!test)
            {
                AddDamageIcon(inflicted, rear, false);

                if (attacker != null)
                {
                    AddDamageArc(attacker);
                    m_recentAttacker = attacker;
                    m_lastAttackTime = Time.time;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Chance is aimedShot + accuracy + (1 − size/2), capped at 1, where size is (100 −
    /// SizeFactor)/100. For example, SizeFactor 40 gives size 0.6 and a base of 0.7, and accuracy
    /// 0.2 adds up to 90%. A chance of 1 skips the random roll.
    /// </summary>
    public virtual bool WillItHit(ConfigWeapon configWeapon, float aimedShot, bool areaDamage, CombatUnit attacker)
    {
        float performanceBoost = attacker == null ? 1f : attacker.PerformanceBoost;
        float size = (100f - this.ConfigVehicle.SizeFactor) / 100f;
        // Hits with no weapon and area hits take accuracy 1; weapon accuracy is a percentage
        // scaled by the attacker's performance boost.
        float accuracy = (configWeapon == null || areaDamage) ? 1f : CombatDriverStats.GetWeaponAccuracy(attacker, configWeapon) * performanceBoost / 100f;
        float chance = Mathf.Min(aimedShot + accuracy + (1f - size / 2f), 1f);

        return chance >= 1f || Random.Range(0f, 1f) <= chance;
    }

    /// <summary>
    /// Pops a floating number over the unit. Amounts below 1 show nothing because of the floor.
    /// Colour marks heals, rear hits, minimum damage of 1 and normal hits, and the unit talks when
    /// a single hit takes more than 15% of full health.
    /// </summary>
    public void AddDamageIcon(float amount, bool rear, bool heal = false)
    {
        int amountInt = Mathf.FloorToInt(amount);

        if (amountInt == 0)
        {
            return;
        }

        int poolID = 0;
        GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatDamageText, out poolID);

        if (go != null)
        {
            go.GetComponent<CombatDamageText>().Init(this, poolID, heal ? 3f : 1f);

            float normalizedAmount = amount / OriginalHealth;

            Text text = go.GetComponentInChildren<Text>();

            if (text != null)
            {
                // Font grows from 25 to 40 as the hit approaches a third of full health. For
                // example, 10% gives Lerp(25, 40, 0.3) = 29.5, stored as 29.
                text.fontSize = heal ? 50 : (int)Mathf.Lerp(25f, 40f, normalizedAmount * 3f);
                text.text = (heal ? "+" : string.Empty) + amountInt;

                if (heal)
                {
                    text.color = SingletonMono<ColorManager>.Instance.HealText;
                }
                else if (rear)
                {
                    text.color = SingletonMono<ColorManager>.Instance.CriticalDamageText;
                }
                else if (amountInt == 1)
                {
                    text.color = SingletonMono<ColorManager>.Instance.NoDamageText;
                }
                else
                {
                    text.color = SingletonMono<ColorManager>.Instance.NormalDamageText;
                }
            }

            if (!heal && normalizedAmount > 0.15f)
            {
                SingletonMono<CombatUnitManager>.Instance.Talk(this, CombatUnitManager.TalkMessage.LotsOfDamage);
            }
        }
    }

    public GameObject AddUnitIcon(string iconName)
    {
        int poolID = 0;
        GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(UIPaths.COMBAT_PREFAB_PARTICLES + iconName, out poolID);

        if (go != null)
        {
            // Icons spawn 2 units above the unit centre with up to 2 units of random sideways
            // offset in x, and AutoReleasePS returns them to the pool when set.
            go.transform.position = new Vector3(UnitCenter.x + Random.Range(-2f, 2f), UnitCenter.y + 2f, UnitCenter.z);

            AutoReleasePS autoRelease = go.GetComponent<AutoReleasePS>();
            if (autoRelease != null)
            {
                autoRelease.Init(poolID);
            }
        }

        return go;
    }

    /// <summary>
    /// Smoke starts below 50% health and fire below 30%. Each effect object is created once and
    /// added to m_parentedEffects, then played or stopped as health crosses the threshold, so
    /// healing stops the effects without destroying them.
    /// </summary>
    protected virtual void UpdateDamageState()
    {
        bool smoke = NormalizedHealth < 0.5f;
        bool fire = NormalizedHealth < 0.3f;

        if (smoke && m_vsSmokeGO == null)
        {
            m_vsSmokeGO = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.PrefabVehicleStateSmoke, Vector3.zero, Quaternion.identity);
            m_vsSmokePS = m_vsSmokeGO.GetComponent<ParticleSystem>();
            m_parentedEffects.Add(m_vsSmokeGO);
        }
        else if (m_vsSmokeGO != null)
        {
            if (smoke)
            {
                m_vsSmokePS.Play();
            }
            else
            {
                m_vsSmokePS.Stop();
            }
        }

        if (fire && m_vsFireGO == null)
        {
            m_vsFireGO = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.PrefabVehicleStateFire, Vector3.zero, Quaternion.identity);
            m_vsFirePS = m_vsFireGO.GetComponent<ParticleSystem>();
            m_parentedEffects.Add(m_vsFireGO);
        }
        else if (m_vsFireGO != null)
        {
            if (fire)
            {
                m_vsFirePS.Play();
            }
            else
            {
                m_vsFirePS.Stop();
            }
        }
    }

    protected void SetAttackedBy(CombatUnit enemy)
    {
    }

    /// <summary>
    /// Makes the clicked enemy the preferred target if it is alive, Visible and within attack range
    /// (at least 1) of the muzzle. Otherwise, for an enemy visible through fog of war, it plays an
    /// invalid click and shows an out-of-range icon. A null enemy does nothing.
    /// </summary>
    public void SelectTarget(CombatUnit enemy)
    {
        bool invalid = false;

        if (enemy != null)
        {
            if (enemy.UnState == UnitState.Alive && enemy.SpawnState == UnitSpawnState.Visible)
            {
                Vector3 enemyPos = enemy.UnitCenter;
                float dist = MuzzlePosition.XZDistance(enemyPos);

                if (dist < Mathf.Max(m_attackRange, 1f))
                {
                    SingletonMono<CombatUIController>.Instance.ClickSound();
                    m_preferredTarget = enemy;
                    ShowTargetLine(enemy, true);
                }
                else
                {
                    invalid = true;
                }
            }
            else
            {
                invalid = true;
            }
        }

        if (invalid && enemy.FOWVisible)
        {
            SingletonMono<CombatUIController>.Instance.ClickInvalidSound();

            int poolID = -1;
            GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatUnitOutOfRange, out poolID);
            go.GetComponent<CombatUIWorldspaceIcon>().Init(enemy, 1f, poolID, 4f, null);
        }
    }

    public virtual void Kill()
    {
    }

    /// <summary>
    /// Waits the breakable object's own collision delay for this unit before releasing it; without
    /// that component there is no delay.
    /// </summary>
    IEnumerator DelayedBreakableObjectCollision(Collision collision)
    {
        CombatBreakableObject bo = collision.gameObject.GetComponent<CombatBreakableObject>();
        if (bo != null)
        {
            yield return new WaitForSeconds(bo.GetCollisionDelay(this));
        }
        BreakableObjectCollision(collision);
        yield return null;
    }

    /// <summary>
    /// Schedules the collided rigidbody's object for destruction in 5 s and turns its collider off
    /// so it no longer blocks units.
    /// </summary>
    protected void BreakableObjectCollision(Collision collision)
    {
        if (collision.collider != null && collision.collider.attachedRigidbody != null && collision.collider.attachedRigidbody.gameObject != null)
        {
            Destroy(collision.collider.attachedRigidbody.gameObject, 5f);
            collision.collider.attachedRigidbody.gameObject.GetComponent<Collider>().enabled = false;
        }
    }

    /// <summary>
    /// Hitting an unbroken breakable object breaks it: it plays its effect, gets gravity and is
    /// released after its delay. For a killed unit, a collision with a live vehicle dissolves the
    /// wreck, and any other collision on a killed vehicle is passed to TerrainCollision.
    /// </summary>
    public void OnCollisionEnter(Collision collision)
    {
        // breakable object hit - let others know
        if (collision.collider != null && collision.collider.attachedRigidbody != null && collision.collider.attachedRigidbody.gameObject != null && collision.collider.attachedRigidbody.gameObject.layer == m_breakableStructureLayer)
        {
            CombatBreakableObject bo = collision.collider.attachedRigidbody.gameObject.GetComponent<CombatBreakableObject>();

            if (bo != null && !bo.Collided)
            {
                bo.Collided = true;
                bo.CollisionEffect();
                collision.collider.attachedRigidbody.useGravity = true;

                // Started by name, so the collision is passed as the single coroutine argument.
                StartCoroutine("DelayedBreakableObjectCollision", collision);
            }
        }

        // corpse collision
        if (UnState == UnitState.Killed)
        {
            // The layer is looked up by name on each corpse collision.
            if (collision.collider != null && collision.collider.attachedRigidbody != null && collision.collider.attachedRigidbody.gameObject != null && collision.collider.attachedRigidbody.gameObject.layer == LayerMask.NameToLayer(UIPaths.LayerVehicle))
            {
                CombatVehicle vehicle = collision.collider.attachedRigidbody.gameObject.GetComponent<CombatVehicle>();
                if (vehicle != null)
                {
                    if (vehicle.UnState != UnitState.Killed)
                    {
                        DisolveKilled();
                    }
                }
            }
            else if (m_unitType == UnitType.Vehicle)
            {
                TerrainCollision(collision);
            }
        }
    }
    private CombatTargetLine m_targetLine;

    /// <summary>
    /// Lets a wreck fall through the ground: it disables every collider on the unit and its roller
    /// trailer, makes the rigidbody dynamic with gravity, and after 5 s DisableUnit freezes it
    /// again.
    /// </summary>
    public void DisolveKilled()
    {
        Collider[] c;
        c = gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider col in c)
        {
            col.enabled = false;
        }

        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().isKinematic = false;

        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Others, AudioID.CorpseCollision);

        Invoke("DisableUnit", 5f);

        if (m_rollerTrailer != null)
        {
            c = m_rollerTrailer.gameObject.GetComponentsInChildren<Collider>();
            foreach (Collider col in c)
            {
                col.enabled = false;
            }
        }
    }

    /// <summary>
    /// Freezes the unit and its trailer as kinematic without gravity, ending the fall started by
    /// DisolveKilled.
    /// </summary>
    protected void DisableUnit()
    {
        GetComponent<Rigidbody>().useGravity = false;
        GetComponent<Rigidbody>().isKinematic = true;
        if ( m_rollerTrailer != null ) 
        {
          m_rollerTrailer.GetComponent<Rigidbody>().useGravity = false;
        m_rollerTrailer.GetComponent<Rigidbody>().isKinematic = true; 
        }
    }

    // vehicle kill
    bool m_stunned;

    protected virtual void TerrainCollision(Collision collision)
    {
    }

    /// <summary>
    /// First death stage. It zeroes health, takes the manager's per-kill amount off the side's HQ
    /// for non-HQ units, and marks the unit killed. It also clears helpers, ranges and outlines,
    /// detaches and hides all weapons, kills launched drones, spawns the explosion, notifies
    /// listeners and removes the unit from combat areas.
    /// </summary>
    protected void KillPart1()
    {
        Health = 0; // 0 - can't have health after death

        // HQ health is reduced directly here, without DoDamage, and the HQ damage notice is sent
        // only when the reduction is positive.
        if (Enemy && SingletonMono<CombatUnitManager>.Instance.EnemyHQ != null && this != SingletonMono<CombatUnitManager>.Instance.EnemyHQ)
        {
            float hpReduced = SingletonMono<CombatUnitManager>.Instance.GetHQHealthReducedPerEnemyKilled(this, true);
            SingletonMono<CombatUnitManager>.Instance.EnemyHQ.Health -= hpReduced;
            if (hpReduced > 0.0f)
            {
                SingletonMono<CombatUnitManager>.Instance.EnemyHQDamage(null, true);
            }
        }
        if (!Enemy && SingletonMono<CombatUnitManager>.Instance.FriendlyHQ != null && this != SingletonMono<CombatUnitManager>.Instance.FriendlyHQ)
        {
            float hpReduced = SingletonMono<CombatUnitManager>.Instance.GetHQHealthReducedPerEnemyKilled(this, false);
            SingletonMono<CombatUnitManager>.Instance.FriendlyHQ.Health -= hpReduced;
            if (hpReduced > 0.0f)
            {
                SingletonMono<CombatUnitManager>.Instance.FriendlyHQDamage(true);
            }
        }

        // Setting Killed before the cleanup below makes every damage path and scan treat the unit
        // as gone from here on.
        m_unitState = UnitState.Killed;

        if (m_enemy)
        {
            TutorialEvents.NotifyTutorialCompleted("ct.friendly.bat_tutorial.static_fight.move");

            if (m_enemyTutorialIndicator != null)
            {
                Destroy(m_enemyTutorialIndicator);
                m_enemyTutorialIndicator = null;
            }
        }

        SetUnitOutline(false, Color.black);

        if (m_targetHelper != null)
        {
            m_targetHelper.gameObject.SetActive(false);
        }
        if (m_targetLine != null)
        {
            m_targetLine.SuddenDeath();
            m_targetLine = null;
        }

        if (m_targetReticle != null)
        {
            m_targetReticle.gameObject.SetActive(false);
        }
        if (m_turretIndicator != null)
        {
            m_turretIndicator.gameObject.SetActive(false);
        }

        if (Type == UnitType.Vehicle || Type == UnitType.Bunker)
        {
            if (m_unitRange != null)
            {
                if (Enemy)
                {
                    SingletonMono<CombatUnitManager>.Instance.FriendlyUnitRange.UpdateRange(m_unitRange, transform.position, m_attackRange, false, false, 0f);
                }
                else
                {
                    SingletonMono<CombatUnitManager>.Instance.EnemyUnitRange.UpdateRange(m_unitRange, transform.position, m_attackRange, false, false, 0f);
                }
            }
        }

        // make all weapons inactive
        foreach (CombatWeapon cw in m_listAllWeapons)
        {
            // Each weapon is cleaned up before its turret pieces are detached as loose physics
            // parts and the weapon object is hidden.
            cw.CleanUp();
            DetachVehiclePart(cw.TurretActual);
            DetachVehiclePart(cw.Turret);
            cw.gameObject.SetActive(false);
        }

        if (m_unitType == UnitType.Drone)
        {
            DronePhysics dronePhysic = GetComponent<DronePhysics>();
            if (dronePhysic != null)
            {
                dronePhysic.Kill();
            }
        }

        // A drone launched by this unit dies with it.
        if (m_droneCombatVehicle != null && m_droneCombatVehicle.UnState == UnitState.Alive)
        {
            m_droneCombatVehicle.Kill();
        }
        if (Enemy && m_unitType == UnitType.Drone)
        {
            SingletonMono<CombatUnitManager>.Instance.NumEnemyDrones--;
        }

        Vector3 pos = transform.position;
        // The explosion sits 0.7 above the terrain under the unit, not at the unit's own height.
        pos.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(pos) + 0.7f;

        if (m_prefabKillExplosion != null)
        {
            GameObject go = Utilities.InstantiateDynamicObject(m_prefabKillExplosion.gameObject, pos);
            if (!SingletonMono<CombatMain>.Instance.MainParameters.nightMap)
            {
                // Outside night maps the explosion's light is removed.
                Utilities.RemoveLight(go.transform);
            }
        }

        // The kill sound is delayed by a random 0 to 0.1 s so several kills at once do not play in
        // sync.
        SingletonMonoPersistent<AudioController>.Instance.PlayClipDelayed(AudioGroupID.VehicleKill, AudioID.VehicleKill, 1.0f, Random.value / 10.0f);

        UICombatEvents.NotifyUnitDestroyed(this);

        Utilities.DeleteNamedChildObjects(transform, UIPaths.ObjectTurnlight);
        m_turnlights.Clear();
        m_turnlightsFlashing = false;

        foreach (CombatArea ca in SingletonMono<CombatUnitManager>.Instance.AllCombatAreas)
        {
            ca.RemoveUnit(this);
        }

        if (m_locator != null)
        {
            Destroy(m_locator.gameObject);
        }
    }

    /// <summary>
    /// Second death stage. It adds drag, blasts every vehicle from a point jittered by up to 1.5
    /// units, frees nearby breakable objects, and detaches, converts and stops the unit's attached
    /// effects. It then clears that list, announces the kill and, for eligible friendly vehicles,
    /// shows a life icon.
    /// </summary>
    protected void KillPart2()
    {
        GetComponent<Rigidbody>().drag = 0.5f;
        GetComponent<Rigidbody>().angularDrag = 0.2f;

        Vector3 pos = new Vector3(transform.position.x + Random.Range(-1.5f, 1.5f), transform.position.y, transform.position.z + Random.Range(-1.5f, 1.5f));

        foreach (CombatVehicle vehicle in SingletonMono<CombatUnitManager>.Instance.AllVehicles)
        {
            if (vehicle == this)
            {
                // The dying unit's own push scales with its mass, capped at 17 × the base force,
                // and gets an upward modifier of 5; other vehicles get the base force with none.
                vehicle.GetComponent<Rigidbody>().AddExplosionForce(ConfigConsts.Inst.VehicleKillExplosionForce * Mathf.Min(GetComponent<Rigidbody>().mass * 0.7f, 17f), pos, ConfigConsts.Inst.UnitDestructionExpForceRadius, 5f);
            }
            else
            {
                vehicle.GetComponent<Rigidbody>().AddExplosionForce(ConfigConsts.Inst.VehicleKillExplosionForce, pos, ConfigConsts.Inst.UnitDestructionExpForceRadius, 0.0f);
            }
        }

        ExplosionForceToBreakableObjects(pos, ConfigConsts.Inst.UnitDestructionExpForceRadius, ConfigConsts.Inst.VehicleKillExplosionForce);

        // Attached effects are turned into standalone objects and stopped, so smoke and fire stay
        // behind instead of following the wreck.
        foreach (GameObject go in m_parentedEffects)
        {
            if (go != null)
            {
                Utilities.ConvertToDynamicObject(go);
                ParticleSystem ps = go.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ps.Stop();
                }

            }
        }

        m_parentedEffects.Clear();

        SingletonMono<CombatUnitManager>.Instance.Talk(this, CombatUnitManager.TalkMessage.UnitKilled);

        // Same eligibility as SetInitialDamage, but for vehicles whose persistent TrueHealth is
        // not 0.
        if (!Enemy && this.ConfigVehicle.UnitType == UnitType.Vehicle &&
            this.ConfigVehicle.Class != VehicleClass.Hq && this.ConfigVehicle.Class != VehicleClass.Defence &&
            SingletonMonoPersistent<GameApplication>.Instance.ServerMode != ServerMode.SpreadSheet &&
            this.StateVehicle != null && this.StateVehicle.TrueHealth != 0)
        {
            AddUnitIcon(UIPaths.UnitIconLife);
        }
    }

    // vehicle part detach
    protected void DetachVehiclePart(Transform part)
    {
        if (part == null)
            return;

        part.gameObject.AddComponent<Rigidbody>();
        part.gameObject.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
        Vector3 localPos = part.transform.localPosition;
        Utilities.ConvertToDynamicObject(part);
        part.position = transform.position + localPos;

        Transform centerOfMass = Utilities.FindNamedChildObject(part, UIPaths.ObjectCenterOfMass);

        if (centerOfMass != null)
        {
            part.gameObject.GetComponent<Rigidbody>().centerOfMass = centerOfMass.localPosition;
        }

        part.GetComponent<Rigidbody>().AddExplosionForce(500f + Random.Range(0f, 200f), this.transform.position, 30f, 3.0f);
        part.GetComponent<Rigidbody>().AddRelativeTorque(Utilities.RandomUnitVector3() * Random.Range(200f, 700f));
        part.gameObject.AddComponent<CombatDestroyVehiclePart>();
    }

    /// <summary>
    /// Iterator that waits five seconds and then deactivates the given object.
    /// </summary>
    protected IEnumerable DisableVehiclePart(GameObject go)
    {
        yield return new WaitForSeconds(5.0f);

        go.SetActive(false);

        yield return null;
    }

    // status effects
    public void SetEMP(float time)
    {
        m_underEMP = true;
        m_underEMPTime = Time.time + time;

        if (!m_stunned)
        {
            SetLights(false, true);
        }

        AddUnitIcon(UIPaths.UnitIconEmp);
        GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesSparking, UnitCenter, transform.rotation);
        m_parentedEffects.Add(go);
        Destroy(go, time);
    }

    /// <summary>
    /// Starts gas damage for the ability's effect time. The first tick comes 0.5 s later and then
    /// one per second from FixedUpdate, each dealing the ability's Effect through SimpleDamage.
    /// </summary>
    public void SetGasBurst(ConfigAbility configAbility)
    {
        m_underGasBurst = true;
        m_underGasBurstTime = Time.time + configAbility.EffectTime;
        m_underGasBurstEffect = configAbility.Effect;
        m_underGasBurstNextDmgTime = Time.time + 0.5f;

        AddUnitIcon(UIPaths.UnitIconGasBurst);
        GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesGasBurst, UnitCenter, transform.rotation);
        m_parentedEffects.Add(go);
        Destroy(go, configAbility.EffectTime);
    }

    GameObject m_enemyTutorialIndicator;
    /// <summary>
    /// Parents the indicator icon to the unit so it follows it; KillPart1 destroys it when the unit
    /// dies.
    /// </summary>
    public void AddEnemyIndicator()
    {
        GameObject go = AddUnitIcon(UIPaths.UnitIconEnemyIndicator);
        if (go != null)
        {
            go.transform.SetParent(transform, true);
            m_enemyTutorialIndicator = go;
        }
    }

    public virtual void CancelRadioSilence()
    {
    }

    public virtual void CancelStillAbility()
    {
    }

    /// <summary>
    /// Applies only while the slowdown is above StunLimit. It lowers the slowdown by the amount,
    /// never below the limit, and restarts the stun timer. For example, with a limit of 0.3, stuns
    /// of 0.5 take 1 to 0.5 and then to 0.3, after which further stuns are ignored until recovery.
    /// </summary>
    public void Stun(float amount)
    {
        if (m_stunSlowdown > ConfigConsts.Inst.StunLimit)
        {
            m_stunSlowdown = Mathf.Max(ConfigConsts.Inst.StunLimit, m_stunSlowdown - amount);
            m_stunEnd = Time.time + ConfigConsts.Inst.StunTime;
            m_stunned = true;

            if (!m_underEMP)
            {
                SetLights(false, true);
            }
        }
    }

    /// <summary>
    /// Heals a percentage of full health, capped at full. For example, 10 on a 200-health unit
    /// restores 20 and shows "+20"; killed units are not healed.
    /// </summary>
    public void Heal(float amount)
    {
        if (UnState == UnitState.Alive)
        {
            float prevHealth = m_health;
            m_health = Mathf.Min(OriginalHealth, Health + (OriginalHealth * amount / 100f));
            AddDamageIcon(m_health - prevHealth, false, true);
            UpdateDamageState();
        }
    }

    /// <summary>
    /// Every Apply method sets its multiplier, draws the wide yellow outline and schedules its own
    /// Cancel. Each Cancel restores the default outline, even if another boost is still running,
    /// and a repeated Apply schedules a second Cancel without removing the first.
    /// </summary>
    public void ApplyPerformanceBoost(float amount, float time)
    {
        if (UnState == UnitState.Alive)
        {
            m_performanceBoost = amount;
            SetUnitOutline(true, Color.yellow);
            Invoke("CancelPerformanceBoost", time);
        }
    }

    /// <summary>
    /// Resets the boost to 1 and returns to the thin default outline; the other Cancel methods do
    /// the same for their own multiplier.
    /// </summary>
    protected void CancelPerformanceBoost()
    {
        m_performanceBoost = 1.0f;
        SetUnitOutline(false, DefualtOutlineColor);
    }

    public void ApplyRangeIncrease(float amount, float time)
    {
        if (UnState == UnitState.Alive)
        {
            m_rangeIncrease = amount;
            SetUnitOutline(true, Color.yellow);
            Invoke("CancelRangeIncrease", time);
        }
    }

    protected void CancelRangeIncrease()
    {
        m_rangeIncrease = 1.0f;
        SetUnitOutline(false, DefualtOutlineColor);
    }

    public void ApplyPenetrationIncrease(float amount, float time)
    {
        if (UnState == UnitState.Alive)
        {
            m_penetrationIncrease = amount;
            SetUnitOutline(true, Color.yellow);
            Invoke("CancelPenetrationIncrease", time);
        }
    }

    protected void CancelPenetrationIncrease()
    {
        m_penetrationIncrease = 1.0f;
        SetUnitOutline(false, DefualtOutlineColor);
    }

    public void ApplyDamageIncrease(float amount, float time)
    {
        if (UnState == UnitState.Alive)
        {
            m_damageIncrease = amount;
            SetUnitOutline(true, Color.yellow);
            Invoke("CancelDamageIncrease", time);
        }
    }

    protected void CancelDamageIncrease()
    {
        m_damageIncrease = 1.0f;
        SetUnitOutline(false, DefualtOutlineColor);
    }

    public void ApplyAOEIncrease(float amount, float time)
    {
        if (UnState == UnitState.Alive)
        {
            m_aoeIncrease = amount;
            SetUnitOutline(true, Color.yellow);
            Invoke("CancelAOEIncrease", time);
        }
    }

    protected void CancelAOEIncrease()
    {
        m_aoeIncrease = 1.0f;
        SetUnitOutline(false, DefualtOutlineColor);
    }

    public void ApplyROFIncrease(float amount, float time)
    {
        if (UnState == UnitState.Alive)
        {
            m_rofIncrease = amount;
            SetUnitOutline(true, Color.yellow);
            Invoke("CancelROFIncrease", time);
        }
    }

    protected void CancelROFIncrease()
    {
        m_rofIncrease = 1.0f;
        SetUnitOutline(false, DefualtOutlineColor);
    }

    public void ApplyAimedShot(float amount, float time)
    {
        if (UnState == UnitState.Alive)
        {
            m_aimedShot = amount;
            SetUnitOutline(true, Color.yellow);
            Invoke("CancelAimedShot", time);
        }
    }

    protected void CancelAimedShot()
    {
        m_aimedShot = 0.0f;
        SetUnitOutline(false, DefualtOutlineColor);
    }

    /// <summary>
    /// Each call adds one and schedules its own decrement after the timer, so overlapping calls
    /// keep the reticle on until the last one expires.
    /// </summary>
    public void EnableAbilityWeaponTargetMode(float timer = 3.0f)
    {
        m_abilityWeaponTarget++;
        Invoke("CancelAbilityWeaponTargetMode", timer);
    }

    protected void CancelAbilityWeaponTargetMode()
    {
        if (m_abilityWeaponTarget > 0)
        {
            m_abilityWeaponTarget--;
        }
    }

    /// <summary>
    /// Caches the position, the position flattened to y = 0 and the flattened, normalized forward
    /// direction, once per Update.
    /// </summary>
    private void UpdatePosDir()
    {
        m_position = transform.position;
        m_position2d = m_position;
        m_position2d.y = 0f;
        m_direction2d = transform.forward;
        m_direction2d.y = 0f;
        m_direction2d.Normalize();
    }

    /// <summary>
    /// Sets the ring target to 1.4; Update grows the ring there and then eases it back to 1.
    /// </summary>
    public void PulseRing()
    {
        m_targetRingScale = 1.4f;
    }

    /// <summary>
    /// Applies a coloured, wide outline or the faint default to every outline renderer. Renderers
    /// are grouped by their first shared material, and each group gets a two-material array of a
    /// base material and this unit's outline material. That outline material is shared by all
    /// groups, so colour and width apply to the whole unit.
    /// </summary>
    protected void SetUnitOutline(bool colored, Color color)
    {
        if (m_unitOutlineRenderers != null && m_genericOutlineMaterial != null)
        {
            Material[] outlineMats;
            List<Material> regularMats = new List<Material>();

            for (int i = 0; i < m_unitOutlineRenderers.Count; i++)
            {
                if (m_unitOutlineRenderers[i] != null)
                {
                    // Each distinct first material is handled once; the group's renderers are
                    // updated together in the inner loop.
                    if (m_unitOutlineRenderers[i].sharedMaterials.Length > 0 && !regularMats.Contains(m_unitOutlineRenderers[i].sharedMaterials[0]))
                    {
                        Material o = m_unitOutlineRenderers[i].sharedMaterials[0];
                        regularMats.Add(o);

                        // A renderer that already has two materials reuses its current pair.
                        // Otherwise the base material is copied, brightened by
                        // CombatUnitBrightnessFactor when it has a ramp multiplier, and paired
                        // with the outline material.
                        if (m_unitOutlineRenderers[i].sharedMaterials.Length == 2)
                        {
                            outlineMats = m_unitOutlineRenderers[i].sharedMaterials;
                        }
                        else
                        {
                            outlineMats = new Material[2];
                            outlineMats[0] = new Material(o);
                            outlineMats[1] = m_genericOutlineMaterial;
                            if (outlineMats[0].HasProperty("_RampMultiplier"))
                            {
                                outlineMats[0].SetFloat("_RampMultiplier", outlineMats[0].GetFloat("_RampMultiplier") * ConfigData.Inst.Consts.CombatUnitBrightnessFactor);
                            }
                        }

                        if (colored)
                        {
                            outlineMats[1].SetColor("_OutlineColor", color);
                        }
                        else
                        {
                            outlineMats[1].SetColor("_OutlineColor", new Color(0.0f, 0.0f, 0.0f, 0.5f));
                        }

                        float outlineWidth = colored ? 0.007f : 0.002f;
                        // Width is 0.007 when coloured and 0.002 otherwise, scaled by SelectRadius
                        // / 18.
                        outlineMats[1].SetFloat("_Outline", outlineWidth * SingletonMonoPersistent<GameApplication>.Instance.SelectRadius / 18f); //Hack to make it look ok on 27"

                        for (int j = 0; j < m_unitOutlineRenderers.Count; j++)
                        {
                            if (m_unitOutlineRenderers[j] != null)
                            {
                                if (m_unitOutlineRenderers[j].sharedMaterials.Length > 0 && m_unitOutlineRenderers[j].sharedMaterials[0] == o)
                                {
                                    m_unitOutlineRenderers[j].materials = outlineMats;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns a pooled drone from its config id at the given position, facing the same way as this
    /// unit. An empty id trips a dev assert and an unknown id does nothing. Enemy is set before
    /// Init, and the weapon is added before PostInit, because both stages read them.
    /// </summary>
    public void LaunchDrone(string droneID, Vector3 position, bool enemy = false)
    {
        if (string.IsNullOrEmpty(droneID))
        {
            DebugUtils.DevAssert(false, "drone thing");
            return;
        }

        ConfigVehicle configDrone = ConfigData.Inst.GetVehicle(droneID);

        if (configDrone == null)
        {
            return;
        }

        int poolID;
        GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(UIPaths.COMBAT_PREFAB_DRONES + configDrone.VehPrefabName, out poolID);

        if (go != null)
        {
            go.transform.position = position;
            go.transform.rotation = transform.rotation;

            m_droneCombatVehicle = go.GetComponent<CombatVehicle>();

            if (m_droneCombatVehicle != null)
            {
                ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(droneID);
                DebugUtils.DevAssert(configVehicle != null, "drone: configVehicle null");

                if (configVehicle != null)
                {
                    // Must precede Init, which makes enemy vehicles keep their spawn state and
                    // non-enemy units Visible, and PostInit, which picks side-specific materials.
                    m_droneCombatVehicle.Enemy = enemy;
                    m_droneCombatVehicle.Init(null, configVehicle, UnitType.Drone);

                    ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(configVehicle.DefaultWeapon);
                    DebugUtils.DevAssert(configWeapon != null, "drone: configWeapon null");

                    if (configWeapon != null)
                    {
                        m_droneCombatVehicle.AddWeapon(configWeapon, null, null, m_droneCombatVehicle.transform.Find(UIPaths.ObjectTurretMuzzle));
                        // PostInit runs after AddWeapon so the drone's primary weapon exists when
                        // PostInit checks for a turret indicator.
                        m_droneCombatVehicle.PostInit();
                        m_droneCombatVehicle.AbilitySpawnedUnit = true;

                        Transform glare = Utilities.FindNamedChildObject(go.transform, UIPaths.ObjectGlare);
                        // Drones launched by an enemy unit get a red glare tint.
                        if (m_enemy && glare != null)
                        {
                            glare.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1f, 0f, 0.05f, 0.37f));
                        }

                        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.DroneLaunch);

                        // The enemy drone count follows this unit's side rather than the enemy
                        // argument; KillPart1 decrements it when an enemy drone dies.
                        if (Enemy)
                        {
                            SingletonMono<CombatUnitManager>.Instance.NumEnemyDrones++;
                        }
                    }
                }
            }
        }
    }
}
