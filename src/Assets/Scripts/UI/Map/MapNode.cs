/*
 * Drives one clickable node on the world map: it snaps itself onto the terrain, looks up its
 * config entry by its GameObject name, and turns live state (lock, points of interest, storms,
 * missions, production) into rings, icons, timers and labels. Awake runs once to cache original
 * transforms and hide everything; Refresh rebuilds the node's look from state and picks the click
 * action; Update keeps the per-frame parts (ring spin, ring alpha, panel visibility, storm timer)
 * current. Arrival events from UIMapEvents tween the node up and fade it out when the convoy heads
 * there, then back when it leaves. ItemClicked uses the action type stored by Refresh to open the
 * matching popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapNode : MonoBehaviour
{
    [SerializeField]
    private GameObject m_ring;
    [SerializeField]
    private GameObject m_ringAmbush;
    [SerializeField]
    private UnityEngine.UI.Image m_imageMission;
    [SerializeField]
    private GameObject m_resource;
    [SerializeField]
    private GameObject m_enemy;
    [SerializeField]
    private UnityEngine.UI.Text m_enemyLevel;
    [SerializeField]
    private UnityEngine.UI.Image m_enemyResource;
    [SerializeField]
    private UIFlash m_iconFlash;
    [SerializeField]
    private RectTransform m_buttonRoot;
    [SerializeField]
    private RectTransform m_lockedRoot;
    [SerializeField]
    private GameObject m_visualRoot;
    [SerializeField]
    private GameObject m_shadow;
    [SerializeField]
    private UnityEngine.UI.Text m_lockedText;
    [SerializeField]
    private UnityEngine.UI.Text m_enemyName;
    [SerializeField]
    private UnityEngine.UI.Text m_missionName;
    [SerializeField]
    private GameObject m_glow;
    [SerializeField]
    private GameObject m_resourceBar;
    [SerializeField]
    private UnityEngine.UI.Text m_resourceTimer;
    [SerializeField]
    private SpriteRenderer m_resourceBarFG;
    [SerializeField]
    private GameObject m_panelRoot;
    [SerializeField]
    private GameObject m_stormTimer;
    [SerializeField]
    private UnityEngine.UI.Text m_stormTimerText;
    [SerializeField]
    private GameObject[] m_shelterMeshes;
    [SerializeField]
    private GameObject[] m_mineMeshes;
    [SerializeField]
    private GameObject[] m_factoryMeshes;
    [SerializeField]
    private GameObject m_buildIcon;

    /// <summary>
    /// The node's identity is its GameObject name, so Awake must apply any name override before
    /// anything below looks up config or state by ID.
    /// </summary>
    public string ID { get { return gameObject.name; } }

    public Vector3 Position2D
    {
        get { return transform.position.x0z(); }
    }

    public enum MapActionType
    {
        None,
        Enemy,
        City,
        Shelter,
        Treasure
    };
    /// <summary>
    /// Set by Refresh and read by ItemClicked to choose a popup; it stays None for locked nodes and
    /// for nodes with no enemy, city or shelter role.
    /// </summary>
    private MapActionType m_actionType = MapActionType.None;

    /// <summary>
    /// Shared by every node: holds the ID of the last node clicked, set in ItemClicked just before
    /// a popup layout opens.
    /// </summary>
    private static string m_clickedNode;
    public static string ClickedNode
    {
        get { return m_clickedNode; }
    }

    private ConfigNode m_configNode = null;
    public ConfigNode ConfigNode { get { return m_configNode; } }

    /// <summary>
    /// Original button scale, button Y and shadow colour are cached in Awake so the departure tween
    /// in OnAboutToArriveAtNode can return exactly to them.
    /// </summary>
    private Vector3 m_buttonRootOrigScale = new Vector3();
    private float m_buttonRootOrigY = 0f;
    private Color m_shadowOrigColor = new Color();

    /// <summary>
    /// True while this node's button is raised and its visuals faded; keeps the enlarge tweens from
    /// starting again and tells other-node events whether a restore is needed.
    /// </summary>
    private bool m_buttonEnlarged = false;
    /// <summary>
    /// Starts true so the first Refresh that finds the node unlocked counts as an unlock and clears
    /// fog of war and fires the unlock tutorial trigger.
    /// </summary>
    private bool m_prevLocked = true;
    /// <summary>
    /// Reports the lock state seen by the most recent Refresh, not a fresh query; before any
    /// Refresh it reads true.
    /// </summary>
    public bool ProbablyLocked { get { return m_prevLocked; } }
    private bool m_rotateRing = false;
    /// <summary>
    /// m_ringAlpha is driven by tween callbacks; Update copies it into the ring material only when
    /// it differs from m_prevRingAlpha, so the material is not rewritten every frame.
    /// </summary>
    private float m_ringAlpha = 1f;
    private float m_prevRingAlpha = 1f;

    /// <summary>
    /// Set in Awake for road nodes with no point of interest; such nodes have their visuals
    /// destroyed and skip nearly all later work.
    /// </summary>
    private bool m_emptyNode = false;

    List<MapStorm> m_storms = null;
    public List<MapStorm> Storms
    {
        get { return m_storms; }
        set { m_storms = value; }
    }
    /// <summary>
    /// A node counts as under a storm only when the assigned list is non-null and non-empty; the
    /// list itself is assigned from outside through Storms.
    /// </summary>
    public bool IsUnderStorm { get { return m_storms != null && m_storms.Count > 0; } }

    /// <summary>
    /// UID of the point of interest whose enemy assets were last cached; a different UID clears
    /// m_enemyAssetsCached so the new enemy gets cached.
    /// </summary>
    private string m_statePOI_UID;

    private bool m_enemyAssetsCached;

    /// <summary>
    /// Desired visibility of the info panel, set by Refresh; Update and Refresh show the panel only
    /// when the current layout is "map".
    /// </summary>
    private bool m_panelRootActive = false;

    public enum MapNodeProductionType
    {
        Unknown,
        Shelter,
        Mine,
        Factory
    }

    /// <summary>
    /// Records which helper ring material was last assigned so Refresh only swaps the ring material
    /// when the kind actually changes.
    /// </summary>
    private RingMaterial m_ringMaterial = RingMaterial.Unknown;

    public enum RingMaterial
    {
        Unknown,
        HelperRingEnemy,
        HelperRingShelter,
        HelperRingCity,
        HelperRingStorm,
        HelperRingMine,
        HelperRingFactory
    };

    private MapNodeProductionType m_productionType = MapNodeProductionType.Unknown;

    /// <summary>
    /// Order matters here: the name override must come first because ID, used for the config
    /// lookup, is the GameObject name.
    /// </summary>
    protected void Awake()
    {
        if (SingletonMono<MapNodeManager>.Created && SingletonMono<MapNodeManager>.Instance.NewNodeNameOverride != null)
        {
            name = SingletonMono<MapNodeManager>.Instance.NewNodeNameOverride;
        }

        DebugUtils.Assert(m_ring != null, "m_ring is null");
        DebugUtils.Assert(m_imageMission != null, "m_imageStoryMission is null");
        DebugUtils.Assert(m_buttonRoot != null, "m_buttonRoot is null");
        DebugUtils.Assert(m_panelRoot != null, "m_panelRoot is null");
        DebugUtils.Assert(m_shadow != null, "m_shadow is null");
        DebugUtils.Assert(m_iconFlash != null, "m_iconFlash is null");
        DebugUtils.Assert(m_missionName != null, "m_missionName is null");

        // Cached before any tween can change them; the restore branch of OnAboutToArriveAtNode
        // tweens back to these values.
        m_buttonRootOrigScale = m_buttonRoot.transform.localScale;
        m_buttonRootOrigY = m_buttonRoot.transform.localPosition.y;
        m_shadowOrigColor = m_shadow.GetComponent<Renderer>().sharedMaterial.color;

        DebugUtils.Assert(SingletonMono<MapNodeManager>.Created, "no map node manager");

        if (m_panelRoot == null)
        {
            return;
        }
        m_panelRootActive = false;
        // Panel and visuals start hidden; Refresh decides later what becomes visible.
        m_panelRoot.SetActiveIfNotActive(m_panelRootActive);

        // Always start off hidden
        m_ring.SetActiveIfNotActive(false);
        if (m_ringAmbush)
        {
            m_ringAmbush.SetActiveIfNotActive(false);
        }
        m_shadow.SetActiveIfNotActive(false);
        if (m_visualRoot != null)
        {
            m_visualRoot.SetActiveIfNotActive(false);
        }

        // Casts from 50 units above the node straight down for up to 100 units against the terrain
        // layer only, so a node placed within 50 units above or below the ground lands on its
        // surface; if nothing is hit the position is left as placed.
        int layerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain);// terrain
        RaycastHit hitInfo;
        if (Physics.Raycast(new Ray(transform.position + Vector3.up * 50f, Vector3.down), out hitInfo, 100f, layerMask))
        {
            transform.position = hitInfo.point;
        }

        // Later code reads m_configNode without a null check, so every node name is expected to
        // match an entry in the config map.
        m_configNode = ConfigManager.Instance.ConfigMap.FindNode(ID);

        // Road nodes without any point of interest are only path points: their visuals are
        // destroyed and m_emptyNode makes Refresh, Update and the arrival handlers skip them.
        if (StatePointsOfInterest.Inst != null && ConfigManager.Created && m_configNode.NodeType == NodeType.Road && m_configNode.POIType == POIType.none)
        {
            // A road node that does not have any POI means it's not a node, and should be destroyed
            m_emptyNode = true;
            Destroy(m_ring.gameObject);
            Destroy(m_ringAmbush.gameObject);
            Destroy(m_shadow.gameObject);
            Destroy(m_panelRoot.gameObject);
            if (m_visualRoot != null)
            {
                Destroy(m_visualRoot.gameObject);
            }

            // Removes the arrival handlers; Awake runs before OnEnable, so when OnEnable later
            // subscribes these handlers the m_emptyNode checks inside them are what keep the node
            // inert.
            UIMapEvents.OnArriveAtNode -= OnArriveAtNode;
            UIMapEvents.OnAboutToArriveAtNode -= OnAboutToArriveAtNode;
        }

        if (m_lockedText != null)
        {
            // The locked label shows the minimum level of the node's zone; it is left unchanged if
            // the zone is not found.
            ConfigZone zone = ConfigManager.Instance.ConfigData.GetZone(GetZone());
            if (zone != null)
            {
                m_lockedText.text = zone.MinimumLevel.ToString();
            }
        }

        {
            // City nodes without an assigned visual root look for one under the map group by
            // renaming the ID prefix, for example "ct_center" becomes "node_center"; a failed
            // match only logs a warning.
            if (m_visualRoot == null && m_configNode.NodeType == NodeType.City && m_visualRoot == null)
            {
                GameObject go = GameObject.Find(UIPaths.ObjectMapGroup);
                if (go != null)
                {
                    string visualRootName = ID.Replace("ct_", "node_");
                    Transform child = Utilities.FindNamedChildObject(go.transform, visualRootName);
                    if (child)
                    {
                        m_visualRoot = child.gameObject;
                    }
                    else
                    {
                        Debug.LogWarning("Visual root did not link: " + visualRootName);
                    }
                }
            }

            // Production type must be set before Refresh runs, since Refresh picks the shelter
            // ring material from m_productionType.
            SetProductionType();
            // Puts the visuals on the shadowed node shader; UpdateShadersGoingAway restores this
            // same shader after a departure tween.
            Utilities.ReplaceShaders(m_visualRoot, Shader.Find("Raven/Nodes-Diffuse-Z-Shadow"), true);
            if (m_buildIcon != null)
            {
                m_buildIcon.SetActiveIfNotActive(false);
            }
        }
    }


    /// <summary>
    /// Runs every frame: spins and fades the ring, keeps the panel tied to the current layout, and
    /// shows a storm countdown.
    /// </summary>
    private void Update()
    {
        if (!m_emptyNode && m_ring != null)
        {
            if (m_rotateRing)
            {
                // Spins the ring about its local Y at 5 degrees per second of game time while
                // lying flat (90 degrees on X); for example at Time.time 18 the angle is 90.
                m_ring.transform.localRotation = Quaternion.Euler(new Vector3(90f, Time.time * 5f, 0f));
            }
            if (m_ringAlpha != m_prevRingAlpha)
            {
                Renderer ringRenderer = m_ring.GetComponent<Renderer>();
                Color color = ringRenderer.material.color;
                color.a = m_ringAlpha;
                ringRenderer.material.color = color;
                m_prevRingAlpha = m_ringAlpha;
            }
        }

        if (m_panelRoot != null)
        {
            // Outside the "map" layout the panel is forced hidden whatever Refresh decided.
            m_panelRoot.SetActiveIfNotActive(UIShowHide.CurrentLayout == "map" ? m_panelRootActive : false);
        }

        // A shelter only shows the storm timer when its production item is in the trade item list;
        // cities show it whenever they are under a storm.
        StatePOI statePOI = StatePointsOfInterest.Inst.FindByNode(ID);
        bool hasProduction = false;
        if (statePOI != null && statePOI.POIType == POIType.production)
        {
            ConfigProduction configProd = ConfigManager.Instance.ConfigData.GetProduction(statePOI.ProductionID, statePOI.Level, true);
            hasProduction = (Array.IndexOf(UIPaths.ItemTrade, configProd.ProducedResource) != -1);
        }

        if ((m_configNode.NodeType == NodeType.City || (m_configNode.NodeType == NodeType.Shelter && hasProduction)) && IsUnderStorm)
        {
            DebugUtils.Assert(m_stormTimer != null, "m_stormTimer is null");
            DebugUtils.Assert(m_stormTimerText != null, "m_stormTimerText is null");
            float stormTime = GetLongestStormTime();
            m_stormTimer.SetActiveIfNotActive(stormTime > 0);
            // The longest remaining storm time is truncated to whole seconds before formatting;
            // the timer object is hidden when that time is zero or less.
            m_stormTimerText.text = Utilities.TimeToLocalizedString((int)stormTime, false);
        }
        else
        {
            if (m_stormTimer != null)
            {
                m_stormTimer.SetActiveIfNotActive(false);
            }
        }
    }


    /// <summary>
    /// Returns the largest remaining storm-over-node time among the assigned storms, or 0 when none
    /// has positive time left. Update calls it only when IsUnderStorm holds, so the list is
    /// non-null there.
    /// </summary>
    public float GetLongestStormTime()
    {
        float time = 0f;
        foreach (MapStorm storm in m_storms)
        {
            float timeLeft = storm.GetStormOverNodeTime();
            if (timeLeft > time)
            {
                time = timeLeft;
            }
        }

        return time;
    }


    /// <summary>
    /// Rebuilds the node's look from current state: lock and fog of war, the point-of-interest role
    /// (enemy, production or treasure), ambush and city rings, ring material, storm scale, mission
    /// labels, and the click action. Called by ItemClicked before acting so the action type
    /// reflects current state.
    /// </summary>
    public void Refresh()
    {
        bool shouldBeResourceVisible = false;
        bool shouldBeEnemyVisible = false;
        bool glow = false;
        Color ringColor = Color.white;

        DebugUtils.Assert(SingletonMono<MapNodeManager>.Created, "no map node manager");
        m_actionType = MapActionType.None;

        // Fog of War Node
        bool locked = StateNodesV2.Inst.IsLocked(ID);

        // The unlock step runs before the empty-node return, so fog of war is cleared and the
        // unlock tutorial fires even for empty road nodes.
        if (!locked && m_prevLocked)
        {
            SingletonMono<MapNodeManager>.Instance.FOW.RemoveFOWFromNode(this);
            TutorialEvents.NotifyTutorialTryTrigger("mt.unlock_node." + this.ID);
        }
        m_prevLocked = locked;

        if (m_emptyNode)
        {
            return;
        }


        // Locked nodes show only the locked marker; returning here leaves the panel, mission
        // labels and ring material untouched.
        if (locked)
        {
            if (m_lockedRoot != null)
            {
                m_lockedRoot.gameObject.SetActiveIfNotActive(true);
            }
            m_ring.SetActiveIfNotActive(false);
            if (m_ringAmbush != null)
            {
                m_ringAmbush.SetActiveIfNotActive(false);
            }
            m_shadow.SetActiveIfNotActive(false);
            if (m_visualRoot != null)
            {
                m_visualRoot.SetActiveIfNotActive(false);
            }
            return;
        }
        else
        {
            if (m_lockedRoot != null)
            {
                m_lockedRoot.gameObject.SetActiveIfNotActive(false);
            }
        }

        if (m_configNode.NodeType == NodeType.Shelter)
        {
            m_actionType = MapActionType.Shelter;
        }
        else if (m_configNode.NodeType == NodeType.City)
        {
            m_actionType = MapActionType.City;
        }

        // An enemy on the node takes priority over any other point of interest there; only when
        // there is none is the node's general point of interest used.
        StatePOI statePOI = StatePointsOfInterest.Inst.FindFirstEnemy(ID);
        if (statePOI == null)
        {
            statePOI = StatePointsOfInterest.Inst.FindByNode(ID);
        }
        else
        {
            if (!locked && statePOI.IsEnemy && statePOI.BattleType == BattleType.Rival)
            {
                SingletonMono<MapTutorial>.Instance.SetPVPNode(ID);
                TutorialEvents.NotifyTutorialTryTrigger("mt.pvp");
            }

            // Enemy assets are cached once per point-of-interest UID; if CacheEnemy returns false
            // the flag stays clear and caching is tried again on the next Refresh.
            if (statePOI != null && !statePOI.UID.Equals(m_statePOI_UID))
            {
                m_enemyAssetsCached = false;
            }

            if (!m_enemyAssetsCached)
            {
                if (AssetLoader.CacheEnemy(statePOI))
                {
                    m_enemyAssetsCached = true;
                    m_statePOI_UID = (statePOI == null) ? null : statePOI.UID;
                }
            }
        }
        if (m_enemyResource != null)
        {
            m_enemyResource.gameObject.SetActiveIfNotActive(false);
        }

        if (statePOI != null)
        {

            m_panelRootActive = true;
            if (statePOI.IsEnemy)
            {
                DebugUtils.Assert(m_configNode.NodeType != NodeType.City, "node should not be city");
                DebugUtils.Assert(m_enemy != null, "m_enemy");
                DebugUtils.Assert(m_enemyLevel != null, "m_enemyLevel");
                DebugUtils.Assert(m_enemyResource != null, "m_enemyResource");

                if (m_enemyName != null)
                {
                    m_enemyName.text = null;
                }

                // is enemy
                string icon = UIPaths.IconPVE;
                // Chooses the map icon by battle type, starting from the plain PVE icon; Rival
                // uses the revenge icon when it is a revenge fight, and Capture shares the PVP
                // icon.
                switch (statePOI.BattleType)
                {
                    case BattleType.Ambush:
                        icon = UIPaths.IconAmbush;
                        break;
                    case BattleType.Boss:
                        icon = UIPaths.IconBoss;
                        break;
                    case BattleType.Defence:
                        icon = UIPaths.IconDefence;
                        break;
                    case BattleType.Rival:
                    {
                        if (statePOI.IsRevenge)
                        {
                            icon = UIPaths.IconRevenge;
                        }
                        else
                        {
                            icon = UIPaths.IconPVP;
                        }

                    }
                        break;
                    case BattleType.Capture:
                        icon = UIPaths.IconPVP;
                        break;
                    case BattleType.Attack:
                        icon = UIPaths.IconPVE;
                        break;
                    case BattleType.Custom:
                        icon = UIPaths.IconPVE;
                        break;
                    case BattleType.Skirmish:
                        icon = UIPaths.IconPVE;
                        break;
                    default:
                        DebugUtils.DevAssert(false, "unknown BattleType");
                        break;
                }

                if (m_enemyName != null)
                {
                    // Only rival fights show the opponent's name; other enemies clear the label.
                    if (statePOI.BattleType == BattleType.Rival)
                    {
                        m_enemyName.text = statePOI.Name;
                    }
                    else
                    {
                        m_enemyName.text = string.Empty;
                    }
                }

                m_ring.SetActiveIfNotActive(true);
                m_shadow.SetActiveIfNotActive(true);
                m_visualRoot.SetActiveIfNotActive(true);

                shouldBeEnemyVisible = true;

                UnityEngine.UI.Image image = m_enemy.GetComponent<UnityEngine.UI.Image>();
                image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PANELS + icon);

                m_actionType = MapActionType.Enemy;

                ringColor = Color.red;

                m_enemyLevel.text = statePOI.Level.ToString();
                m_enemyLevel.gameObject.SetActiveIfNotActive(true);

                // The reward icon uses the first reward's inventory icon; it is hidden when there
                // are no rewards and always for ambush battles.
                List<CombatResultPopup.RewardItem> items = CombatResultPopup.GetBattleRewards(statePOI);
                bool enableEnemyResource = (items.Count > 0 && statePOI.BattleType != BattleType.Ambush);
                m_enemyResource.gameObject.SetActiveIfNotActive(enableEnemyResource);
                if (items.Count > 0)
                {
                    ConfigItem item = ConfigData.Inst.GetItem(items[0].ID);
                    if (item != null)
                    {
                        m_enemyResource.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + item.InventoryIcon);
                    }
                }
            }
            else if (statePOI.POIType == POIType.production)
            {
                DebugUtils.Assert(m_configNode.NodeType == NodeType.Shelter, "node should be shelter or road");
                DebugUtils.Assert(m_resource != null, "m_resource is null");
                
                if (ID.Equals("Shelter9"))
                {
                    TutorialEvents.NotifyTutorialTryTrigger("mt.first_shelter");
                }

                // is resource                
                m_ring.SetActiveIfNotActive(true);
                m_shadow.SetActiveIfNotActive(true);
                m_visualRoot.SetActiveIfNotActive(true);

                shouldBeResourceVisible = true;

                ConfigProduction configProd = ConfigManager.Instance.ConfigData.GetProduction(statePOI.ProductionID, statePOI.Level, true);
                ConfigItem item = ConfigManager.Instance.ConfigData.GetItem(configProd.ProducedResource);

                string resourceIcon = null;

                if (item != null)
                {
                    resourceIcon = item.InventoryIcon;
                }

                UnityEngine.UI.Image resource = m_resource.GetComponent<UnityEngine.UI.Image>();
                resource.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + resourceIcon);

                // The build icon appears when the production config has zero capacity; with zero
                // capacity the resource bar and timer are hidden too.
                m_buildIcon.SetActiveIfNotActive(configProd.MaxCapacity == 0);

                // count is > 0
                glow = (statePOI.GetTrueAmount() > 0);

                int secsNextProd = statePOI.GetSecondsToNextProduction();

                // Show resources bar
                if (configProd.MaxCapacity > 0)
                {
                    m_resourceBar.gameObject.SetActiveIfNotActive(true);
                    m_resourceTimer.gameObject.SetActiveIfNotActive(true);
                    if (secsNextProd < 0)
                    {
                        m_resourceBarFG.material.SetFloat("_Health", 0f);
                    }
                    else
                    {
                        // The bar fills as production nears: with 30 of 120 production seconds
                        // left the _Health value is 1 - 30/120 = 0.75; a negative seconds value
                        // means complete and gives 0.
                        m_resourceBarFG.material.SetFloat("_Health", (1f - ((float)secsNextProd / (float)configProd.ProductionTime)));
                    }

                    bool full;
                    m_resourceTimer.text = GetResourceTimer(statePOI, configProd, out full);
                }
                else
                {
                    m_resourceBar.gameObject.SetActiveIfNotActive(false);
                    m_resourceTimer.gameObject.SetActiveIfNotActive(false);
                }


                // A negative seconds-to-next-production means production is complete, so the ring
                // stops spinning.
                m_rotateRing = (secsNextProd >= 0); // if production is complete, don't rotate the ring anymore
                ringColor = Color.white;
            }
            else if (statePOI.POIType == POIType.treasure)
            {
                DebugUtils.DevAssert(m_configNode.NodeType == NodeType.Ambush, "node should be ambush");
                if (m_enemyName != null)
                {
                    m_enemyName.text = String.Empty;
                }

                if (m_enemyLevel != null)
                {
                    m_enemyLevel.text = String.Empty;
                }

            }
            else
            {
                DebugUtils.DevAssert(false, "bad POIType");
            }

            if (m_resource != null)
            {
                // Resource and enemy icons are set together here so that exactly the branch taken
                // above decides which one shows.
                m_resource.SetActiveIfNotActive(shouldBeResourceVisible);
            }
            if (m_enemy != null)
            {
                m_enemy.SetActiveIfNotActive(shouldBeEnemyVisible);
            }

            if (m_glow != null)
            {
                m_glow.SetActiveIfNotActive(glow);
            }
        }
        else if (m_configNode.NodeType == NodeType.Ambush && StateConvoy.Inst.CurrentNode != ID)
        {
            DebugUtils.Assert(m_configNode.NodeType != NodeType.City, "node should not be city");
            DebugUtils.Assert(m_enemy != null, "m_enemy is null");
            DebugUtils.Assert(m_enemyLevel != null, "m_enemyLevel is null");
            DebugUtils.Assert(m_ringAmbush != null, "m_ringAmbush");
            m_ringAmbush.SetActiveIfNotActive(true);
        }
        else if (m_configNode.NodeType == NodeType.City)
        {
            // Show city ring
            m_panelRootActive = true;
            m_ring.SetActiveIfNotActive(true);
            m_shadow.SetActiveIfNotActive(true);
            if (m_visualRoot != null)
            {
                m_visualRoot.SetActiveIfNotActive(true);
            }
        }
        else
        {
            m_panelRootActive = false;
            m_ring.SetActiveIfNotActive(false);
            m_shadow.SetActiveIfNotActive(false);
            if (m_visualRoot != null)
            {
                m_visualRoot.SetActiveIfNotActive(false);
            }
        }


        // apply ring material
        Renderer ringRenderer = m_ring.GetComponent<Renderer>();

        // Enemy material wins over node type; shelters pick by production type, so an Unknown
        // production type keeps whatever material the ring already has.
        if (statePOI != null && statePOI.IsEnemy)
        {
            if (m_ringMaterial != RingMaterial.HelperRingEnemy)
            {
                ringRenderer.material = SingletonMono<MapNodeManager>.Instance.HelperRingEnemy;
            }
            m_ringMaterial = RingMaterial.HelperRingEnemy;
        }
        else if (m_configNode.NodeType == NodeType.Shelter)
        {
            switch (m_productionType)
            {
                case MapNodeProductionType.Shelter:
                    if (m_ringMaterial != RingMaterial.HelperRingShelter)
                    {
                        ringRenderer.material = SingletonMono<MapNodeManager>.Instance.HelperRingShelter;
                    }
                    m_ringMaterial = RingMaterial.HelperRingShelter;
                    break;
                case MapNodeProductionType.Mine:
                    if (m_ringMaterial != RingMaterial.HelperRingMine)
                    {
                        ringRenderer.material = SingletonMono<MapNodeManager>.Instance.HelperRingMine;
                    }
                    m_ringMaterial = RingMaterial.HelperRingMine;
                    break;
                case MapNodeProductionType.Factory:
                    if (m_ringMaterial != RingMaterial.HelperRingFactory)
                    {
                        ringRenderer.material = SingletonMono<MapNodeManager>.Instance.HelperRingFactory;
                    }
                    m_ringMaterial = RingMaterial.HelperRingFactory;
                    break;
            }
        }
        else if (m_configNode.NodeType == NodeType.City)
        {
            if (m_ringMaterial != RingMaterial.HelperRingCity)
            {
                ringRenderer.material = SingletonMono<MapNodeManager>.Instance.HelperRingCity;

            }
            m_ringMaterial = RingMaterial.HelperRingCity;
        }
        else
        {
            m_ring.SetActiveIfNotActive(false);
        }

        // A storm overrides any material chosen above and doubles the ring scale from 4 to 8.
        if (IsUnderStorm)
        {
            if (m_ringMaterial != RingMaterial.HelperRingStorm)
            {
                ringRenderer.material = SingletonMono<MapNodeManager>.Instance.HelperRingStorm;
            }
            m_ringMaterial = RingMaterial.HelperRingStorm;

            m_ring.transform.localScale = new Vector3(8.0f, 8.0f, 8.0f);
        }
        else
        {
            m_ring.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
        }

        if (m_ring != null)
        {
            // The colour chosen above (red for enemies, white otherwise) keeps the current fade
            // alpha so a running departure tween is not undone.
            ringColor.a = m_ringAlpha;
            ringRenderer.material.color = ringColor;
        }

        // Under a storm the ring always spins, even if production just set m_rotateRing to false.
        if (IsUnderStorm)
        {
            m_rotateRing = true;
        }

        // mission notification
        ConfigMission currentMission = null;
        ConfigTask currentTask = null;
        // Scans every unfinished mission whose current task is at this node; if several match, the
        // last one in the list sets the label and icon.
        for (int i = 0; i < StateManager.Instance.StateData.Missions.Count; i++)
        {
            StateMission mission = StateManager.Instance.StateData.Missions[i];

            if (mission.IsCompleted)
                continue;

            ConfigMission configMission = ConfigData.Inst.GetMission(mission.MissionID);
            ConfigTask task = configMission.GetTask(mission.CurrentTask);
            if (task.Location == ID)
            {
                currentMission = configMission;
                currentTask = task;
                if (currentTask.NotificationIcon != UIPaths.Missing)
                {
                    m_imageMission.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + currentTask.NotificationIcon);
                }
                // Story tasks fire their tutorial trigger each Refresh while active here; the
                // recon fight task also completes the static-fight tutorial step.
                if (currentMission.MissionType == MissionType.story)
                {
                    if (task.ID.Equals("tk_tutorial_reconFight"))
                    {
                        TutorialEvents.NotifyTutorialCompleted("mt.tk_tutorial_staticFight");
                    }
                    TutorialEvents.NotifyTutorialTryTrigger("mt." + task.ID);
                }
            }
        }

        if (currentTask == null)
        {
            m_missionName.gameObject.SetActiveIfNotActive(false);
        }
        else
        {
            m_missionName.gameObject.SetActiveIfNotActive(true);
            m_missionName.text = LS.Format(currentTask.Description);
        }

        // The mission icon shows only when a task is here and that task has a notification icon.
        m_imageMission.gameObject.SetActiveIfNotActive(currentTask != null && currentTask.NotificationIcon != UIPaths.Missing);

        m_panelRoot.SetActiveIfNotActive(UIShowHide.CurrentLayout == "map" ? m_panelRootActive : false);
    }

    /// <summary>
    /// Registers under the GameObject name, which Awake has already replaced with any override
    /// because Awake runs before OnEnable.
    /// </summary>
    protected void OnEnable()
    {
        SingletonMono<MapNodeManager>.Instance.RegisterNode(gameObject.name, this);

        UIMapEvents.OnArriveAtNode += OnArriveAtNode;
        UIMapEvents.OnAboutToArriveAtNode += OnAboutToArriveAtNode;
        UIMapEvents.OnUIFlash += OnUIFlash;

    }

    /// <summary>
    /// Unsubscribes all three event handlers; unregistering is skipped when the manager no longer
    /// exists.
    /// </summary>
    protected void OnDisable()
    {
        UIMapEvents.OnArriveAtNode -= OnArriveAtNode;
        UIMapEvents.OnAboutToArriveAtNode -= OnAboutToArriveAtNode;
        UIMapEvents.OnUIFlash -= OnUIFlash;

        if (SingletonMono<MapNodeManager>.Created)
        {
            SingletonMono<MapNodeManager>.Instance.UnregisterNode(this);
        }

        if (m_emptyNode)
        {
            return;
        }
    }

    public void OnFocusNotification(string node)
    {
    }

    
    /// <summary>
    /// Flashes only the matching node: after 0.8 seconds the panel scales to 1.5 over 0.4 seconds
    /// and returns once through the ping-pong loop.
    /// </summary>
    public void OnUIFlash(string node)
    {
        if (ID != node)
        {
            return;
        }

        LeanTween.scale(m_panelRoot, new Vector3(1.5f, 1.5f, 1.5f), 0.4f).setLoopPingPong(1).setEase(LeanTweenType.easeInOutSine).setDelay(0.8f);
    }

    public void OnArriveAtNode(string node)
    {
        if (m_emptyNode)
        {
            return;
        }
    }

    /// <summary>
    /// Handles the convoy heading to a node: the target node raises and enlarges its button and
    /// fades its visuals, every other node that was raised returns to its original look. start
    /// selects an immediate tween; otherwise the same tween waits 1 second.
    /// </summary>
    public void OnAboutToArriveAtNode(string node, bool start)
    {
        if (m_emptyNode)
        {
            return;
        }

        if (node == ID)
        {
            // Switches to an alpha shader first so the colour tweens to clear below can fade the
            // visuals.
            Utilities.ReplaceShaders(m_visualRoot, Shader.Find("Nodes-Raven/Alpha-Diffuse-Z"), false);

            if (!m_buttonEnlarged)
            {
                Renderer[] renderers = new Renderer[0];
                if (m_visualRoot != null)
                {
                    renderers = m_visualRoot.GetComponentsInChildren<Renderer>(true);
                }

                if (start)
                {
                    // Scales the button to 1.5 times its original size and lifts it 100 units over
                    // 0.3 seconds while renderers, shadow and ring alpha fade to clear.
                    LeanTween.scale(m_buttonRoot, m_buttonRootOrigScale * 1.5f, 0.3f).setEase(LeanTweenType.linear);
                    LeanTween.moveLocalY(m_buttonRoot.gameObject, m_buttonRootOrigY + 100f, 0.3f).setEase(LeanTweenType.linear);
                    foreach (Renderer renderer in renderers)
                    {
                        LeanTween.color(renderer.gameObject, Color.clear, 0.3f).setEase(LeanTweenType.linear);
                    }

                    if (m_shadow != null)
                    {
                        LeanTween.color(m_shadow, Color.clear, 0.3f).setEase(LeanTweenType.linear);
                    }

                    // The ring is faded through UpdateRingAlphaCallback rather than a colour
                    // tween; Update copies the value into the ring material.
                    LeanTween.value(gameObject, UpdateRingAlphaCallback, 1, 0, 0.3f).setEase(LeanTweenType.linear);
                }
                else
                {
                    LeanTween.scale(m_buttonRoot, m_buttonRootOrigScale * 1.5f, 0.3f).setEase(LeanTweenType.linear).setDelay(1f);
                    LeanTween.moveLocalY(m_buttonRoot.gameObject, m_buttonRootOrigY + 100f, 0.3f).setEase(LeanTweenType.linear).setDelay(1f);
                    foreach (Renderer renderer in renderers)
                    {
                        LeanTween.color(renderer.gameObject, Color.clear, 0.3f).setEase(LeanTweenType.linear).setDelay(1f);
                    }

                    if (m_shadow != null)
                    {
                        LeanTween.color(m_shadow, Color.clear, 0.3f).setEase(LeanTweenType.linear).setDelay(1f);
                    }

                    LeanTween.value(gameObject, UpdateRingAlphaCallback, 1, 0, 0.3f).setEase(LeanTweenType.linear).setDelay(1f);
                }
            }
            m_buttonEnlarged = true;

            if (m_iconFlash != null)
            {
                m_iconFlash.gameObject.SetActiveIfNotActive(true);
                m_iconFlash.Trigger();
            }
        }
        else
        {
            if (m_buttonEnlarged)
            {
                Renderer[] renderers = null;
                if (m_visualRoot != null)
                {
                    renderers = m_visualRoot.GetComponentsInChildren<Renderer>(true);
                }

                // Cancels tweens still running on the button and on this object, such as the
                // ring-alpha tween, before starting the 1.5 second restore so the two do not
                // fight.
                LeanTween.cancel(m_buttonRoot.gameObject);
                LeanTween.cancel(gameObject);

                LeanTween.scale(m_buttonRoot, m_buttonRootOrigScale, 1.5f).setEase(LeanTweenType.linear);
                LeanTween.moveLocalY(m_buttonRoot.gameObject, m_buttonRootOrigY, 1.5f).setEase(LeanTweenType.linear);

                if (renderers != null)
                {
                    foreach (Renderer renderer in renderers)
                    {
                        LeanTween.color(renderer.gameObject, Color.white, 1.5f).setEase(LeanTweenType.linear);
                    }
                }

                if (m_shadow != null)
                {
                    LeanTween.color(m_shadow, m_shadowOrigColor, 1.5f).setEase(LeanTweenType.linear);
                }

                // When the ring alpha returns to 1, the shadowed shader is put back on the
                // visuals.
                LeanTween.value(gameObject, UpdateRingAlphaCallback, 0, 1, 1.5f).setEase(LeanTweenType.linear).setOnComplete(UpdateShadersGoingAway);

                m_buttonEnlarged = false;
            }

            if (m_iconFlash != null)
            {
                m_iconFlash.gameObject.SetActiveIfNotActive(false);
            }
        }
    }


    /// <summary>
    /// Tween callback; only stores the value, which Update applies to the ring material on the next
    /// frame.
    /// </summary>
    protected void UpdateRingAlphaCallback(float val)
    {
        m_ringAlpha = val;
    }


    protected void UpdateShadersGoingAway()
    {
        Utilities.ReplaceShaders(m_visualRoot, Shader.Find("Raven/Nodes-Diffuse-Z-Shadow"), true);
    }

    /// <summary>
    /// Looks up the config node again by ID rather than using m_configNode, so it also works from
    /// Awake before anything else is cached.
    /// </summary>
    public string GetZone()
    {
        return ConfigManager.Instance.ConfigMap.FindNode(ID).Zone;
    }

    /// <summary>
    /// Fuel cost to travel to this node: locked nodes return 99999 as an unreachable cost, snowy
    /// nodes cost the PlowSnow action, all others the Move action.
    /// </summary>
    public int GetCost()
    {
        if (StateNodesV2.Inst.IsLocked(ID))
        {
            return 99999;
        }

        if (StateNodesV2.Inst.IsSnow(ID))
        {
            return ConfigData.Inst.GetActionCost("PlowSnow").FuelCost;
        }
        else
        {
            return ConfigData.Inst.GetActionCost("Move").FuelCost;
        }
    }

    /// <summary>
    /// Opens the popup for this node's role. Clicks are ignored in the "camp" layout; otherwise
    /// Refresh runs first so m_actionType matches current state, then the clicked ID is stored for
    /// the popup to read.
    /// </summary>
    public void ItemClicked()
    {
        if (UIShowHide.CurrentLayout == "camp")
        {
            return;
        }

        // Update reference to state during click
        Refresh();

        SingletonMono<UIMap>.Instance.ClickSound();
        m_clickedNode = ID;

        // Nodes whose action is None or Treasure fall through the switch: the click sound plays
        // and the clicked ID is stored, but no popup opens.
        switch (m_actionType)
        {
            case MapActionType.Enemy:
                if (m_configNode.NodeType == NodeType.Ambush)
                {
                    UIShowHide.AuxChangeLayout("ambushPopUp", true);
                }
                else
                {
                    UIShowHide.AuxChangeLayout("battlePopUp", true);
                }
                break;
            case MapActionType.City:
                // Clicking the center city while holding cows completes the shelter-collect
                // tutorial step, and the arrival step too if the convoy is already there.
                if (m_configNode.ID == "ct_center" && StateInventory.Inst.GetAmount(UIPaths.ItemCows) > 0)
                {
                    TutorialEvents.NotifyTutorialCompleted("mt.collect_shelter_popup");
                    if (StateConvoy.Inst.CurrentNode.Equals("ct_center"))
                    {
                        TutorialEvents.NotifyTutorialCompleted("mt.arrive.ct_center");
                    }
                }
                UIShowHide.AuxChangeLayout("cityPopUp", true);
                break;
            case MapActionType.Shelter:
            {
                if (m_configNode.ID == "Shelter9")
                {
                    TutorialEvents.NotifyTutorialCompleted("mt.first_shelter");
                }

                bool handledAid = false;
                // Standing on a shelter with a daily trade mission whose single task is located
                // here and whose items are owned opens the aid confirmation instead of the
                // production popup.
                if (StateConvoy.Inst.CurrentNode == ID)
                {
                    for (int i = 0; i < StateData.Inst.Missions.Count; ++i)
                    {
                        StateMission mission = StateData.Inst.Missions[i];
                        if (mission.MissionType == MissionType.dailyTrade)
                        {
                            ConfigMission configMission = ConfigData.Inst.GetMission(mission.MissionID);
                            DebugUtils.DevAssert(configMission.GetNumTasks() == 1, "not one task for aid mission");
                            ConfigTask task = configMission.GetTask(0);
                            if (task.Location == ID)
                            {
                                if (task.OwnsItems())
                                {
                                    UIShowHide.AuxChangeLayout("confirmAidPopUp", true);
                                    handledAid = true;
                                }
                            }
                        }
                    }
                }

                if (!handledAid)
                {
                    UIShowHide.AuxChangeLayout("productionPopUp", true);
                }

                break;
            }
        }
    }


    /// <summary>
    /// Builds the production countdown text and reports whether production is complete. For 3725
    /// seconds: 1 hour and (3725 % 3600) / 60 = 2 minutes; for 125 seconds: 2 minutes and 5
    /// seconds. Exactly -1 means complete: full is set and the full text is returned.
    /// </summary>
    public static string GetResourceTimer(StatePOI statePOI, ConfigProduction configProd, out bool full)
    {
        int secsNextProd = statePOI.GetSecondsToNextProduction();

        full = false;
        if (secsNextProd == -1)
        {
            // Complete
            full = true;
            return LS.Get("tr.ui.shelter_popup_full");
        }
        else if (secsNextProd >= 3600f)
        {
            return LS.Format("tr.ui.node_popup_0h_1m", (int)(secsNextProd / 3600f), (int)((secsNextProd % 3600f) / 60f));
        }
        else
        {
            return LS.Format("tr.ui.node_popup_0m_1s", (int)(secsNextProd / 60f), (int)(secsNextProd % 60f));
        }
    }

    /// <summary>
    /// Picks the node's production type and shows the mesh for its level. Only shelter nodes with a
    /// production point of interest get a type; anything else leaves every level at -1, which hides
    /// all meshes.
    /// </summary>
    public void SetProductionType()
    {
        int shelterLevel = -1;
        int mineLevel = -1;
        int factoryLevel = -1;

        if (m_configNode.NodeType == NodeType.Shelter)
        {
            StatePOI statePOI = StatePointsOfInterest.Inst.FindByNode(ID);
            if (statePOI != null && statePOI.POIType == POIType.production)
            {

                ConfigProduction configProd = ConfigManager.Instance.ConfigData.GetProduction(statePOI.ProductionID, statePOI.Level, true);
                // Production counts as a mine when its item is in neither the crafting resource
                // list nor the trade list; otherwise an empty collection cost means a shelter and
                // a non-empty one a factory.
                bool isMine = (Array.IndexOf(UIPaths.ItemCraftingResource, configProd.ProducedResource) == -1 && Array.IndexOf(UIPaths.ItemTrade, configProd.ProducedResource) == -1);
                if (string.IsNullOrEmpty(configProd.CollectionCost))
                {
                    if (isMine)
                    {
                        // The level is clamped to the last mesh index: level 5 with 3 meshes shows
                        // mesh 2.
                        mineLevel = Mathf.Min(statePOI.Level, m_mineMeshes.Length - 1);
                        m_productionType = MapNodeProductionType.Mine;
                    }
                    else
                    {
                        shelterLevel = Mathf.Min(statePOI.Level, m_shelterMeshes.Length - 1);
                        m_productionType = MapNodeProductionType.Shelter;
                    }
                }
                else
                {
                    if (isMine)
                    {
                        mineLevel = Mathf.Min(statePOI.Level, m_mineMeshes.Length - 1);
                        m_productionType = MapNodeProductionType.Mine;
                    }
                    else
                    {
                        factoryLevel = Mathf.Min(statePOI.Level, m_factoryMeshes.Length - 1);
                        m_productionType = MapNodeProductionType.Factory;
                    }
                }
            }
        }

        // Exactly one mesh across the three sets is active, the one at the chosen level of the
        // chosen type; all others, including every mesh of the other two types, are turned off.
        for (int i = 0; i < m_shelterMeshes.Length; ++i)
        {
            m_shelterMeshes[i].SetActiveIfNotActive(i == shelterLevel);
        }

        for (int i = 0; i < m_mineMeshes.Length; ++i)
        {
            m_mineMeshes[i].SetActiveIfNotActive(i == mineLevel);
        }

        for (int i = 0; i < m_factoryMeshes.Length; ++i)
        {
            m_factoryMeshes[i].SetActiveIfNotActive(i == factoryLevel);
        }
    }
}
