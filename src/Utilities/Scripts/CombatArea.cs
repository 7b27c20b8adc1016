/*
 * Tracks the friendly and enemy vehicle units standing inside a trigger volume and, on a cooldown,
 * applies an effect picked by the area's type: it adds combat energy, heals the most damaged
 * friendly unit, scatters mines, or marks a capture point. Init adds the mesh, renderer and
 * trigger collider, picks per-type materials and places the icon, while CreateRoundedRectangle
 * builds a rounded outline that follows the terrain. Trigger callbacks fill the two unit lists,
 * and Update reads them to run the cooldown and feed UpdateVisuals. While enabled the area is
 * registered with CombatUnitManager, and capture areas use that registry to decide when the enemy
 * HQ falls.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Unity runs Awake and Update in edit mode as well, so the outline and icon are built while the
/// scene is being edited.
/// </summary>
[ExecuteInEditMode]
public class CombatArea : MonoBehaviour
{
    public enum CombatAreaType
    {
        Energy,
        Lookout,
        Heal,
        Capture,
        Minefield,
        RollingMinefield,
    }

    /// <summary>
    /// This is a target length. The real segment length is adjusted so the outline's total length
    /// divides into whole segments.
    /// </summary>
    private const float PreferredSegmentLength = 2f;
    /// <summary>
    /// This is the outer radius of each corner arc. CreateRoundedRectangle also uses the literals 6
    /// and 3 next to this constant, for two arcs and one arc.
    /// </summary>
    private const float ArcSize = 3f;
    /// <summary>
    /// Multiplies the arc step count, so corners get more quads than their share of the length
    /// alone would give.
    /// </summary>
    private const int ArcTessellation = 3;
    private const float LineWidth = 0.7f;
    /// <summary>
    /// Lifts the outline vertices and the collider centre above the raycasted terrain height.
    /// </summary>
    private const float LineHeightOffset = 0.5f;
    private const float UMultiplier = 0.5f;
    private const float IconScale = 0.85f;
    /// <summary>
    /// Added to every countdown. The visual cooldown fraction subtracts it again, so the final 1.5
    /// s reads as ready.
    /// </summary>
    private const float CooldownDelay = 1.5f;

    public CombatAreaType m_type;
    public Vector2 m_size = Vector2.zero;
    /// <summary>
    /// Seconds between triggers, not counting CooldownDelay. After every success except the first,
    /// this field itself is multiplied by m_cooldownSlowdown.
    /// </summary>
    public float m_cooldownTime = 0;
    public float m_cooldownSlowdown = 1;
    /// <summary>
    /// Decremented on each success, and the object is deactivated when it reaches exactly zero.
    /// </summary>
    public int m_totalAvailable = 999;

    private Mesh m_lineMesh;
    private MeshFilter m_lineMeshFilter;
    private MeshRenderer m_meshRenderer;
    private bool m_initialized;
    private float m_uOffset;
    private Transform m_icon;
    private Material m_lineMaterial;
    private Material m_iconMaterial;
    /// <summary>
    /// Seconds left until the next trigger. Zero or less means the area is ready.
    /// </summary>
    private float m_cooldownCountdown;
    /// <summary>
    /// Stays true until the first success. That success skips the slowdown multiply, and for
    /// Capture it only arms the timer.
    /// </summary>
    private bool m_firstCooldown;
    private Color m_highlightColor;
    /// <summary>
    /// Cleared at the start of every Update and set only in the frame a capture fires. Other areas
    /// therefore see it only between that Update and this area's next one.
    /// </summary>
    private bool m_captured;
    /// <summary>
    /// Set by RecreateOnUpdate so the rebuild happens inside Update instead of at the moment of the
    /// call.
    /// </summary>
    private bool m_recreateOnUpdate;

    /// <summary>
    /// Alive friendly vehicles inside the trigger. OnTriggerEnter adds to it and RemoveUnit takes
    /// units out.
    /// </summary>
    List<CombatUnit> m_units = new List<CombatUnit>();
    List<CombatUnit> m_enemies = new List<CombatUnit>();

    public CombatAreaType Type { get { return m_type; } }

    public List<CombatUnit> Units { get { return m_units; } }
    public List<CombatUnit> Enemies { get { return m_enemies; } }

    public bool Captured { get { return m_captured; } }

    /// <summary>
    /// On first Awake nothing is initialised yet, so Clean does nothing and this amounts to Init
    /// followed by an outline build.
    /// </summary>
    void Awake()
    {
        Recreate();
        m_firstCooldown = true;
        m_captured = false;
    }

    protected void OnEnable()
    {
        // Registration is skipped when no manager exists yet, so the area does not appear in
        // AllCombatAreas.
        if (SingletonMono<CombatUnitManager>.Created)
        {
            SingletonMono<CombatUnitManager>.Instance.RegisterCombatArea(this);
        }
    }

    protected void OnDisable()
    {
        if (SingletonMono<CombatUnitManager>.Created)
        {
            SingletonMono<CombatUnitManager>.Instance.UnregisterCombatArea(this);
        }
    }

    public void Update()
    {
        // Nothing runs until Init has finished.
        if (!m_initialized)
        {
            return;
        }

        // The line material stays null when ColorManager did not exist during Init. Recreate
        // clears the initialised flag and retries every frame until it succeeds.
        if (m_lineMaterial == null)
        {
            Recreate();
            return;
        }

        if (m_recreateOnUpdate)
        {
            m_recreateOnUpdate = false;
            Recreate();
            return;
        }

        // The outline texture scrolls at 0.15 UV units per second, but only while friendly units
        // are inside and no enemies are.
        m_lineMaterial.SetFloat("_UOffset", m_uOffset);

        if (m_units.Count > 0 && m_enemies.Count == 0)
        {
            m_uOffset += Time.deltaTime * 0.15f;
        }

        // Lookout and Capture outlines turn UIRed while any enemy is inside, and white otherwise.
        if (m_type == CombatAreaType.Lookout || m_type == CombatAreaType.Capture)
        {
            m_lineMaterial.color = m_enemies.Count > 0 ? SingletonMono<ColorManager>.Instance.UIRed : new Color(1f, 1f, 1f);
        }

        m_captured = false;

        // Handle cooldown
        if (m_cooldownCountdown < 0.001f && m_units.Count > 0)
        {
            // Energy, Heal and the two minefield types fire even when enemies are present, while
            // Lookout and Capture need the area free of enemies. Lookout has no case below, so
            // success stays false for it.
            if (m_type == CombatAreaType.Energy || m_type == CombatAreaType.Heal || m_type == CombatAreaType.Minefield || m_type == CombatAreaType.RollingMinefield || m_enemies.Count == 0)
            {
                bool success = false;
                switch (m_type)
                {
                    case CombatAreaType.Energy:
                        {
                            // At maximum energy nothing happens and no cooldown starts, so the
                            // check repeats every frame until energy drops.
                            if (SingletonMono<CombatMain>.Instance.CombatEnergy < ConfigManager.Instance.ConfigData.Consts.CombatMaxEnergy)
                            {
                                SingletonMono<CombatMain>.Instance.CombatEnergy++;
                                UICombatEvents.NotifyEnergyChange();
                                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectEnergy, 0.6f);

                                GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatFlyingEnergy,
                                    transform.position, Quaternion.identity);
                                go.transform.SetParent(SingletonMono<CombatUIController>.Instance.HudIndicators, true);
                                RectTransform rt = go.GetComponent<RectTransform>();
                                // The screen pixel position is scaled into the HUD rect. For
                                // example, x 960 on a 1920-wide screen with a 1280-wide rect gives
                                // 640.
                                Vector2 viewportPosition = Camera.main.WorldToScreenPoint(transform.position);
                                RectTransform r = SingletonMono<CombatUIController>.Instance.HudIndicators;
                                viewportPosition.x = (viewportPosition.x / Screen.width) * r.rect.width;
                                viewportPosition.y = (viewportPosition.y / Screen.height) * r.rect.height;
                                rt.anchoredPosition = viewportPosition;

                                if (rt != null)
                                {
                                    // The icon starts at 2.5x scale and shrinks to 1x while flying
                                    // to the energy container over 1.3 s. Its alpha fades out
                                    // between 0.9 s and 1.1 s, and it is destroyed when the move
                                    // completes.
                                    go.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
                                    LeanTween.scale(go, new Vector3(1.0f, 1.0f, 1.0f), 1.3f).setEase(LeanTweenType.easeInOutCubic);
                                    LeanTween.move(go, SingletonMono<CombatUIController>.Instance.CombatStatusPanel.EnergyContainer.transform.position, 1.3f).setEase(LeanTweenType.easeInOutCubic).setDestroyOnComplete(true);
                                    LeanTween.alpha(rt, 0f, 0.2f).setEase(LeanTweenType.easeInCubic).setDelay(0.9f);
                                }

                                TutorialEvents.NotifyTutorialCompleted("ct.energy.bat_tutorial.ability_fight");

                                success = true;
                            }
                            break;
                        }
                    case CombatAreaType.Heal:
                        {
                            // The outer check guarantees m_units is not empty, so First cannot
                            // throw. Only a unit below full health is healed, and float.MaxValue
                            // tops it off completely.
                            CombatUnit lowestHealth = m_units.OrderBy(u => u.NormalizedHealth).First();
                            if (lowestHealth.NormalizedHealth < 1.0f)
                            {
                                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.Heal, 1.0f);
                                lowestHealth.Heal(float.MaxValue);
                                success = true;
                            }
                            break;
                        }
                    case CombatAreaType.Capture:
                        {
                            // The first trigger only starts the timer, so a capture needs one full
                            // cooldown of uncontested presence.
                            if (m_firstCooldown)
                            {
                                success = true;
                            }
                            else
                            {
                                m_captured = true;

                                bool allCaptured = true;
                                // Every other registered Capture area must currently report
                                // Captured, and this area counts as captured. When it is the only
                                // Capture area, the HQ is destroyed at once.
                                foreach (CombatArea ca in SingletonMono<CombatUnitManager>.Instance.AllCombatAreas)
                                {
                                    if (ca != this && ca.Type == CombatAreaType.Capture && !ca.Captured)
                                    {
                                        allCaptured = false;
                                        break;
                                    }
                                }
                                if (allCaptured)
                                {
                                    // Destroy HQ
                                    SingletonMono<CombatMain>.Instance.SetEnemyHQDestroyed();
                                }
                            }
                            break;
                        }
                    case CombatAreaType.Minefield:
                    case CombatAreaType.RollingMinefield:
                        {
                            int weaponID = 0;
                            // The integer overload of Random.Range excludes the upper bound, so 1
                            // to 3 mines are dropped.
                            int num = Random.Range(1, 4);
                            for (int i = 0; i < num; ++i)
                            {
                                string prefab = m_type == CombatAreaType.Minefield ? UIPaths.PrefabCombatMine : UIPaths.PrefabCombatRollingMine;
                                GameObject landMineGO = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(UIPaths.COMBAT_PREFAB_WEAPONS + prefab, out weaponID);

                                Vector3 spawnPos = Vector3.zero;
                                // Positions are drawn from the central 80% of the area in local x
                                // and z, then converted to world space. Their height is then
                                // replaced by the terrain height, plus 2 for rolling mines.
                                spawnPos.x = Random.Range(-m_size.x * 0.4f, m_size.x * 0.4f);
                                spawnPos.z = Random.Range(-m_size.y * 0.4f, m_size.y * 0.4f);
                                spawnPos = transform.TransformPoint(spawnPos);
                                spawnPos.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(spawnPos);
                                if (m_type == CombatAreaType.RollingMinefield)
                                {
                                    spawnPos.y += 2f;
                                }

                                landMineGO.transform.position = spawnPos;
                                CombatMine mine = landMineGO.GetComponent<CombatMine>();
                                if (mine != null)
                                {
                                    // The true argument to GetConfigAbility selects the rolling
                                    // config, and only RollingMinefield passes true.
                                    float time = m_type == CombatAreaType.Minefield ? ConfigConsts.Inst.MinefieldLifetime : ConfigConsts.Inst.RollingMinefieldLifetime;

                                    mine.Init(weaponID, CombatMine.GetConfigAbility(m_type != CombatAreaType.Minefield), 
                                        time, ConfigConsts.Inst.RollingMinefieldMagDistance, true, false);
                                    mine.Enemy = true;
                                }
                            }
                            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.MineDrop, 1f);
                            success = true;
                        }
                        break;
                }

                if (success)
                {
                    // Reaching zero deactivates the object, which triggers OnDisable and
                    // unregisters the area.
                    if (--m_totalAvailable == 0)
                    {
                        gameObject.SetActive(false);
                    }

                    // The slowdown compounds. With a time of 10 and a slowdown of 1.2, the waits
                    // are 11.5, then 13.5 (12 + 1.5), then 15.9 (14.4 + 1.5).
                    if (!m_firstCooldown)
                    {
                        m_cooldownTime *= m_cooldownSlowdown;
                    }
                    m_firstCooldown = false;

                    m_cooldownCountdown = m_cooldownTime + CooldownDelay;
                }
            }
        }

        if (m_cooldownCountdown > 0)
        {
            // A Capture countdown is pinned at full while the area is empty or contested, so any
            // interruption restarts the capture.
            if (m_type == CombatAreaType.Capture && (m_units.Count == 0 || m_enemies.Count > 0))
            {
                // If there are enemies in it just keep the cooldown full.
                m_cooldownCountdown = m_cooldownTime + CooldownDelay;
            }
            else
            {
                m_cooldownCountdown = Mathf.Max(0, m_cooldownCountdown - Time.deltaTime);
            }
        }
        float cooldown = 0;
        // The fraction is computed only when m_cooldownTime exceeds CooldownDelay by more than
        // 0.001, and otherwise stays 0. For example, a time of 10 and a countdown of 6.5 give (6.5
        // − 1.5) / 10 = 0.5, and the final 1.5 s gives negative values.
        if (m_cooldownTime - CooldownDelay > 0.001)
        {
            cooldown = (m_cooldownCountdown - CooldownDelay) / m_cooldownTime;
        }
        UpdateVisuals(cooldown);
    }

    void UpdateVisuals(float cooldown)
    {
        if (m_iconMaterial != null)
        {
            // The value is remapped before clamping to 0..1: 0 becomes 0.14, 0.5 becomes about
            // 0.638, and 1 is clamped to 1.
            float coolTime = cooldown * 0.9951f + 0.07f + 0.07f;
            m_iconMaterial.SetFloat("_Cooldown", Mathf.Clamp01(coolTime));
        }
        if (m_lineMaterial != null)
        {
            // The property name must match the shader's spelling. The highlight shows when the
            // fraction is below 0.001, which includes the negative values during the final delay,
            // and black is used otherwise.
            m_lineMaterial.SetColor("_Hightlight", (cooldown < 0.001f) ? m_highlightColor : Color.black);
            m_lineMaterial.SetFloat("_CooldownMultiplier", m_type == CombatAreaType.Capture ? 0.3f : 1.0f);
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        CombatUnit unit = collider.gameObject.GetComponent<CombatUnit>();
        // Only vehicles that are alive when they enter are counted, while exit removes any
        // CombatUnit regardless of its type.
        if (unit != null && unit.Type == UnitType.Vehicle && unit.UnState == CombatUnit.UnitState.Alive)
        {
            // Only track vehicle units that are still in combat
            if (unit.Enemy)
            {
                m_enemies.Add(unit);
            }
            else
            {
                m_units.Add(unit);
            }
        }
    }

    void OnTriggerExit(Collider collider)
    {
        CombatUnit unit = collider.gameObject.GetComponent<CombatUnit>();
        if (unit != null)
        {
            // RemoveUnit picks the list from the unit's current Enemy flag and removes only the
            // first match. A unit whose flag changed while inside is therefore not found.
            RemoveUnit(unit);
        }
    }

    public void RemoveUnit(CombatUnit unit)
    {
        if (unit.Enemy)
        {
            int index = m_enemies.IndexOf(unit);
            if (index != -1)
            {
                m_enemies.RemoveAt(index);
            }
        }
        else
        {
            int index = m_units.IndexOf(unit);
            if (index != -1)
            {
                m_units.RemoveAt(index);
            }
        }
    }

    public void Init()
    {
        // Minefields get no icon, and any existing icon is destroyed below.
        bool showIcon = m_type != CombatAreaType.Minefield && m_type != CombatAreaType.RollingMinefield;

        // Components, the mesh, materials and the collider are set up only once, until Clean
        // resets the flag.
        if (!m_initialized)
        {
            if (gameObject.GetComponent<MeshFilter>() == null)
            {
                gameObject.AddComponent<MeshFilter>();
            }

            if (gameObject.GetComponent<MeshRenderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>();
            }

            if (gameObject.GetComponent<BoxCollider>() == null)
            {
                gameObject.AddComponent<BoxCollider>();
            }

            m_lineMesh = new Mesh();

            m_lineMeshFilter = GetComponent<MeshFilter>();
            m_lineMeshFilter.mesh = m_lineMesh;

            m_meshRenderer = GetComponent<MeshRenderer>();
            m_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            if (SingletonMono<ColorManager>.Created)
            {
                switch (m_type)
                {
                    case CombatAreaType.Energy:
                        // Each area gets its own copy of the asset material, so the per-frame
                        // SetFloat and colour changes do not affect other areas.
                        m_meshRenderer.material = m_lineMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaLineYellow, true));
                        m_highlightColor = SingletonMono<ColorManager>.Instance.AreaEnergyColor;
                        break;
                    case CombatAreaType.Heal:
                        m_meshRenderer.material = m_lineMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaLineHeal, true));
                        m_highlightColor = SingletonMono<ColorManager>.Instance.AreaHealColor;
                        break;
                    case CombatAreaType.Lookout:
                        m_meshRenderer.material = m_lineMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaLineCamo, true));
                        m_highlightColor = SingletonMono<ColorManager>.Instance.AreaLookoutColor;
                        break;
                    case CombatAreaType.Capture:
                        m_meshRenderer.material = m_lineMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaLineCapture, true));
                        m_highlightColor = SingletonMono<ColorManager>.Instance.AreaCaptureColor;
                        break;
                    case CombatAreaType.Minefield:
                    case CombatAreaType.RollingMinefield:
                        m_meshRenderer.material = m_lineMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaLineMinefield, true));
                        m_highlightColor = SingletonMono<ColorManager>.Instance.AreaMinefieldColor;
                        break;
                }
            }

            BoxCollider bc = gameObject.GetComponent<BoxCollider>();
            DebugUtils.DevAssert(bc != null, "bc");
            if (bc != null)
            {
                // The collider is 5 units tall with footprint m_size. Its centre is local, at the
                // terrain height under the pivot plus the offset.
                bc.size = new Vector3(m_size.x, 5f, m_size.y);
                bc.center = new Vector3(0f, CombatTerrainRaycast.GetRaycastedHeight(transform.position) + LineHeightOffset, 0f);
                bc.isTrigger = true;
            }

            gameObject.layer = LayerMask.NameToLayer(UIPaths.LayerCombatArea);

            CreateRoundedRectangle();

            m_initialized = true;
        }

        // An existing icon child is reused. Otherwise every child is deleted before a new icon is
        // instantiated and renamed so the next Init finds it.
        m_icon = Utilities.FindNamedChildObject(transform, UIPaths.PrefabCombatAreaIcon, true);
        if (m_icon == null && showIcon)
        {
            Utilities.DeleteAllChildObjects(transform);
            GameObject go = Utilities.InstantiateAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatAreaIcon, transform.position, Quaternion.identity, true);
            m_icon = go.transform;
            m_icon.SetParent(transform, true);
            m_icon.name = UIPaths.PrefabCombatAreaIcon;
        }
        else if (!showIcon)
        {
            if (m_icon != null)
            {
                Destroy(m_icon.gameObject);
            }
            m_icon = null;
        }

        if (m_icon != null)
        {
            MeshRenderer mat = m_icon.gameObject.GetComponent<MeshRenderer>();
            if (mat != null)
            {
                switch (m_type)
                {
                    case CombatAreaType.Energy:
                        mat.material = m_iconMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaEnergy, true));
                        break;
                    case CombatAreaType.Heal:
                        mat.material = m_iconMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaHeal, true));
                        break;
                    case CombatAreaType.Lookout:
                        mat.material = m_iconMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaLookout, true));
                        break;
                    case CombatAreaType.Capture:
                        mat.material = m_iconMaterial = new Material((Material)Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialCombatAreaCapture, true));
                        break;
                }
            }

            // The icon is scaled from the shorter side. A 10 × 14 area gives an icon scale of 8.5.
            float areaSize = Mathf.Min(m_size.x, m_size.y);
            m_icon.transform.localScale = new Vector3(areaSize * IconScale, 1f, areaSize * IconScale);

            Vector3 pos = Vector3.zero;
            float highestY = float.MinValue;
            // A 6 × 6 grid at steps of 0.2 from −0.5 to 0.5 in icon space is sampled, and the icon
            // is raised to the highest terrain point plus 0.25.
            for (float y = -0.5f; y < 0.51f; y += 0.2f)
            {
                for (float x = -0.5f; x < 0.51f; x += 0.2f)
                {
                    pos.x = x;
                    pos.z = y;
                    float height = CombatTerrainRaycast.GetRaycastedHeight(m_icon.transform.TransformPoint(pos)) + 0.25f;
                    if (height > highestY)
                    {
                        highestY = height;
                    }
                }
            }

            m_icon.transform.localPosition = new Vector3(0f, highestY, 0f);
        }

        // The root is flattened to y 0, so the absolute heights written into the local vertex and
        // icon y values line up with the world.
        Vector3 temp = transform.position;
        temp.y = 0f;
        transform.position = temp;

        UpdateVisuals(0f);
    }

    /// <summary>
    /// The mesh and icon references are released and the initialised flag cleared so Init rebuilds
    /// everything. Added components and the line material are left in place.
    /// </summary>
    public void Clean()
    {
        if (m_initialized)
        {
            m_lineMesh.Clear();
            m_lineMesh = null;

            m_icon = null;
            m_iconMaterial = null;

            m_initialized = false;
        }
    }

    public void Recreate()
    {
        Clean();
        Init();
        CreateRoundedRectangle();
    }

    void CreateRoundedRectangle()
    {
        m_lineMesh.Clear();

        // Worked example for a 20 × 12 area: total length 58.85, giving 30 segments, 2 arc steps,
        // 22 residual segments and adjTessellation 6. Width lines get floor(13.75) = 13, height
        // lines (22 − 13) / 2 = 4, then width becomes 13 / 2 = 6, so segmentCount ends at 48.
        float curveLength = ArcSize * (Mathf.PI * 0.5f);
        float totalLength = curveLength * 4f + (m_size.x - 6) * 2f + (m_size.y - 6) * 2f;
        int segmentCount = Mathf.CeilToInt(totalLength / PreferredSegmentLength);
        float segSize = totalLength / segmentCount;
        int arcTessellation = Mathf.Max(1, Mathf.RoundToInt(curveLength / segSize));
        int residualSegments = segmentCount - 4 * arcTessellation;
        int adjTessellation = arcTessellation * ArcTessellation;
        int widthLineSegments = Mathf.FloorToInt(m_size.x / (m_size.x + m_size.y) * residualSegments);
        int heightLineSegments = (residualSegments - widthLineSegments) / 2;
        widthLineSegments /= 2;
        segmentCount = adjTessellation * 4 + widthLineSegments * 2 + 2 + heightLineSegments * 2 + 2;

        // Areas too small for at least one segment per side, such as any side of 6 or less, keep
        // the cleared, empty mesh.
        if (segmentCount < 1 || adjTessellation < 1 || widthLineSegments < 1 || heightLineSegments < 1)
        {
            return;
        }

        int nVertices = segmentCount * 2;
        Vector3[] vertices = new Vector3[nVertices];
        Vector3[] normals = new Vector3[nVertices];
        Vector2[] uvs = new Vector2[nVertices];

        for (int i = 0; i < nVertices; ++i)
        {
            normals[i] = Vector3.up;
        }

        // Each segment is one quad joining vertex pair i to pair i + 1. The modulo wraps the last
        // quad back to pair 0 to close the loop.
        int[] tris = new int[segmentCount * 6];
        for (int i = 0; i < segmentCount; ++i)
        {
            tris[i * 6] = (i * 2 + 2) % (segmentCount * 2);
            tris[i * 6 + 1] = (i * 2 + 1) % (segmentCount * 2);
            tris[i * 6 + 2] = (i * 2 + 0) % (segmentCount * 2);
            tris[i * 6 + 3] = (i * 2 + 3) % (segmentCount * 2);
            tris[i * 6 + 4] = (i * 2 + 1) % (segmentCount * 2);
            tris[i * 6 + 5] = (i * 2 + 2) % (segmentCount * 2);
        }

        int seg = 0;
        float u = 0;

        float d = (m_size.x - 6);
        float e = (m_size.y - 6);
        float totLength = d * 2 + e * 2 + 3 * 2 * Mathf.PI;
        // u advances by distance times this factor, so the loop's total u is the integer
        // floor(totLength × 0.5) and the texture meets itself at the seam. For 20 × 12 that gives
        // 29 / 58.85 ≈ 0.493.
        float uSegLength = Mathf.Floor(totLength * UMultiplier) / totLength;

        // Sides are built in order: k = 0 is bottom (+x), 1 right (+z), 2 top (−x) and 3 left
        // (−z). Each side's straight is followed by its corner arc, giving 2(width + 1) + 2(height
        // + 1) + 4·adjTessellation cross-sections, which matches segmentCount.
        for (int k = 0; k < 4; ++k)
        {
            int n = ((k & 1) == 0) ? widthLineSegments : heightLineSegments;
            float segSizeCorrected = (((k & 1) == 0) ? (d / widthLineSegments) : (e / heightLineSegments));

            Vector2 offsetDirection = ((k & 1) == 0) ? Vector2.right : Vector2.up;
            Vector2 pos = ((k & 1) == 0) ? new Vector2(-(m_size.x / 2f - ArcSize), -(m_size.y / 2f - LineWidth)) : new Vector2(m_size.x / 2f - LineWidth, -(m_size.y / 2f - ArcSize));

            if (((k & 2) == 2))
            {
                offsetDirection = -offsetDirection;
                pos = -pos;
            }

            // The loop emits n + 1 cross-sections but advances pos only n times, so pos ends at
            // the side's end, where the arc begins.
            for (int i = 0; i <= n; ++i)
            {
                Vector2 nextStart = pos + offsetDirection * segSizeCorrected;
                AddLineSegment(pos, nextStart, ref vertices, ref uvs, ref seg, ref u);
                if (i != n)
                {
                    u += uSegLength * Vector2.Distance(pos, nextStart);
                    pos = nextStart;
                }
            }

            // The arc centre sits ArcSize − LineWidth to the left of the direction of travel. That
            // makes the centreline radius 2.3 and the outer edge radius 3, touching the area's
            // boundary.
            Vector3 orig = new Vector3(-offsetDirection.y * (ArcSize - LineWidth) + pos.x, 0, offsetDirection.x * (ArcSize - LineWidth) + pos.y);
            for (int j = adjTessellation - 1; j >= 0; --j)
            {
                // Angles count down through the quadrant (k ^ 1). For k = 0 they run from just
                // under π to π/2, sweeping from below the centre to its +x side, which is where
                // side 1 starts.
                float ang = (j + (k ^ 1) * adjTessellation) / (adjTessellation * 4f) * 2 * Mathf.PI;
                Vector3 v1 = orig + new Vector3(Mathf.Sin(ang) * (ArcSize - LineWidth - LineWidth), 0, Mathf.Cos(ang) * (ArcSize - LineWidth - LineWidth));
                Vector3 v2 = orig + new Vector3(Mathf.Sin(ang) * (ArcSize - LineWidth + LineWidth), 0, Mathf.Cos(ang) * (ArcSize - LineWidth + LineWidth));
                // Each step adds 1/(4·adjTessellation) of the 6π term in totLength, so the four
                // arcs together add exactly that term.
                u += uSegLength * (6 * Mathf.PI) / (4 * adjTessellation);
                AddSegment(v1, v2, ref vertices, ref uvs, ref seg, ref u);
            }
        }

        // Vertices are assigned before triangles so that Unity's index validation sees the full
        // vertex count.
        m_lineMesh.vertices = vertices;
        m_lineMesh.normals = normals;
        m_lineMesh.uv = uvs;
        m_lineMesh.triangles = tris;
    }

    void AddLineSegment(Vector2 pos, Vector2 nextPos, ref Vector3[] vertices, ref Vector2[] uvs, ref int seg, ref float u)
    {
        Vector2 dest = nextPos - pos;
        // The cross-section is perpendicular to the direction of travel and spans LineWidth on
        // each side of pos. Only the start point is used.
        Vector3 offset = new Vector3(-dest.y, 0f, dest.x).normalized * LineWidth;

        Vector3 fromV = new Vector3(pos.x, 0, pos.y);
        Vector3 topV = fromV + offset;
        Vector3 botV = fromV - offset;

        AddSegment(topV, botV, ref vertices, ref uvs, ref seg, ref u);
    }

    void AddSegment(Vector3 v1, Vector3 v2, ref Vector3[] vertices, ref Vector2[] uvs, ref int seg, ref float u)
    {
        int nVertices = seg * 2;
        // Each vertex keeps its local x and z but takes the terrain height at its world position
        // plus the offset, so the outline drapes over the ground.
        v1.y = CombatTerrainRaycast.GetRaycastedHeight(transform.TransformPoint(v1)) + LineHeightOffset;
        v2.y = CombatTerrainRaycast.GetRaycastedHeight(transform.TransformPoint(v2)) + LineHeightOffset;

        vertices[nVertices] = v1;
        vertices[nVertices + 1] = v2;

        // u runs continuously along the loop, with v set to 0 on one edge of the line and 1 on the
        // other.
        uvs[nVertices] = new Vector2(u, 0f);
        uvs[nVertices + 1] = new Vector2(u, 1f);

        seg++;
    }

    public void RecreateOnUpdate()
    {
        // The rebuild happens on the next Update, which then returns early and skips that frame's
        // cooldown work.
        m_recreateOnUpdate = true;
    }
}
