/*
 * Drives the map popup for one production point of interest (shelter, factory or mine), either
 * unbuilt or built, where the player can collect or buy its output, build it or upgrade it.
 * OnEnable takes the clicked node id, runs Init and subscribes to map events, and Update re-runs
 * Init about once a second while the popup is enabled. Init finds the node and its POI state,
 * classifies it with SetProductionType, and then runs the matching Init* methods. Those methods
 * fill texts and sprites and add layer names to m_layers, and the component is then handed to
 * UIShowHideChildren. The button handlers send game commands and raise an inventory update, which
 * comes back through OnUpdateInventory as another Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements UIShowHideChildrenLayerIfc by exposing the Layers set, rebuilt on every Init, and its
/// own gameObject.
/// </summary>
public class UIProductionPopup : MonoBehaviour, UIShowHideChildrenLayerIfc
{
    [Header("Header")]
    [SerializeField] private Text m_popupTitle = null;
    [SerializeField] private Image m_imageMission = null;
    [SerializeField] private Text m_missionName = null;
    [SerializeField] private Text m_productionName = null;

    [Header("Inventory")]
    [SerializeField] private Image m_inventoryResourceImage = null;
    [SerializeField] private Image m_resourceBar = null;
    [SerializeField] private Text m_resourceTimer = null;
    [SerializeField] private Text m_stockAmount = null;
    [SerializeField] private Text m_youHave = null;
    [SerializeField] private Button m_buyButton = null;
    [SerializeField] private Text m_buyButtonText = null;
    [SerializeField] private Text m_buyButtonPrice = null;
    [SerializeField] private Image m_buyButtonImage = null;
    [SerializeField] private Button m_buyAllButton = null;
    [SerializeField] private Text m_buyAllButtonText = null;
    [SerializeField] private Image m_buyAllButtonImage = null;
    [SerializeField] private Text m_buyAllButtonPrice = null;
    [SerializeField] private Text m_getNowButtonText = null;
    [SerializeField] private Text m_stormTimerText = null;
    [SerializeField] private Text m_nextBatchReadyText = null;

    [Header("Upgrade & Build")]
    [SerializeField] private Text m_upgradeBuildTitle = null;

    [Header("Upgrade")]
    [SerializeField] private Text m_nextUpgradeText = null;
    [SerializeField] private UIResourceItem m_prefabResourceItem = null;
    [SerializeField] private GameObject m_upgradeResource = null;
    [SerializeField] private Text m_capacityFrom = null;
    [SerializeField] private Text m_capacityTo = null;

    [Header("Build")]
    [SerializeField] private GameObject m_buildResource = null;
    [SerializeField] private Text m_nextBuildText = null;
    [SerializeField] private Image m_buildResourceImage = null;
    [Header("Wallet")]
    [SerializeField] private Image m_walletCostImage = null;
    [SerializeField] private Text m_walletCostAmount = null;


    /// <summary>
    /// Copied from MapNode.ClickedNode in OnEnable. While it is null or empty, Init returns at once
    /// and nothing is refreshed.
    /// </summary>
    private string m_nodeID = null;

    /// <summary>
    /// Looked up again on every Init. OnDisable and UpgradeClicked call SetProductionType on it,
    /// and InitStorm reads its storm state.
    /// </summary>
    private MapNode m_mapNode = null;
    /// <summary>
    /// Set only when the POI has a production id. It is the id passed to the collect and upgrade
    /// commands, and it keeps its previous value otherwise.
    /// </summary>
    private string m_poiUID = null;
    /// <summary>
    /// Computed in InitInventory as the quantity that BuyAllClicked and CollectClicked collect, so
    /// it reflects the most recent Init.
    /// </summary>
    private int m_allAmount = 0;
    /// <summary>
    /// True after OnEnable pushes a tutorial. It stops a second push, picks the matching pop in
    /// OnDisable, and makes the buy handlers complete "mt.shelter.start".
    /// </summary>
    private bool m_tutorialPushed = false;
    /// <summary>
    /// Config of the POI's production at its current level. It is replaced only when the POI has a
    /// production id.
    /// </summary>
    private ConfigProduction m_configProduction;

    private string m_missionUID = null;


    /// <summary>
    /// The six colours below are captured in Awake from the serialized widgets, so InitInventory
    /// can restore them after greying the buttons out with DisabledColor.
    /// </summary>
    private Color m_buyButtonTextColor = Color.black;
    private Color m_buyAllButtonTextColor = Color.black;

    private Color m_buyButtonPriceColor = Color.black;
    private Color m_buyAllButtonPriceColor = Color.black;

    private Color m_buyButtonImageColor = Color.black;
    private Color m_buyAllButtonImageColor = Color.black;

    /// <summary>
    /// Chosen by SetProductionType. Init's switch has no case for None, so such a node shows only
    /// the header.
    /// </summary>
    private ProductionNodeType m_productionType = ProductionNodeType.None;
    private StatePOI m_statePOI = null;

    /// <summary>
    /// The plain members are unbuilt nodes and the Built* members are built ones. SetProductionType
    /// picks a Built* member when the config's MaxCapacity is above 0.
    /// </summary>
    public enum ProductionNodeType
    {
        None,
        Shelter,
        BuiltShelter,
        Factory,
        BuiltFactory,
        Mine,
        BuiltMine
    }

    /// <summary>
    /// Layer names that the Init* methods add to m_layers to choose which child groups are shown.
    /// </summary>
    private readonly string Upgrade = "upgrade";
    private readonly string LockUpgrade = "lockUpgrade";
    private readonly string LockUpgradeLevel = "lockUpgradeLevel";
    private readonly string CanUpgrade = "canUpgrade";
    private readonly string CantUpgrade = "cantUpgrade";
    private readonly string GetButtons = "getButtons";
    private readonly string CollectButtons = "collectButtons";
    private readonly string CantCollectButtons = "cantCollectButtons";
    private readonly string TankFullButtons = "tankFullButtons";
    private readonly string GetNowButtons = "getNowButtons";
    private readonly string Mission = "mission";
    private readonly string CapacityTo = "capacityTo";
    private readonly string UnbuiltFactory = "unbuiltFactory";
    private readonly string UnbuiltMine = "unbuiltMine";
    private readonly string UnbuiltShelter = "unbuiltShelter";
    private readonly string Shelter = "shelter";
    private readonly string Factory = "factory";
    private readonly string Mine = "mine";
    private readonly string Build = "build";
    private readonly string CanBuild = "canBuild";
    private readonly string CantBuild = "cantBuild";
    private readonly string LockBuild = "lockBuild";
    private readonly string LockBuildLevel = "lockBuildLevel";
    private readonly string Inventory = "inventory";
    private readonly string Capacity = "capacity";
    private readonly string GetAll = "getAll";
    private readonly string Wallet = "wallet";
    private readonly string Storm = "storm";

    /// <summary>
    /// Holds float.MaxValue while the popup is disabled, so Time.time minus it is negative and
    /// Update never refreshes. OnEnable sets it to the current time.
    /// </summary>
    private float m_lastUpdateTime = float.MaxValue;

    /// <summary>
    /// Cleared at the start of each Init and then filled from scratch, so a layer added on one
    /// refresh never lingers into the next.
    /// </summary>
    private readonly HashSet<string> m_layers = new HashSet<string>();
    public HashSet<string> Layers {  get { return m_layers; } }

    /// <summary>
    /// Opaque grey (153 of 255 on each channel), applied to the buy button parts that cannot be
    /// used.
    /// </summary>
    private static readonly Color DisabledColor = new Color(153 / 255f, 153 / 255f, 153 / 255f, 255 / 255f);

    /// <summary>
    /// Static so that the missing-resources popup can read it after MissingResClicked switches
    /// layouts. Awake resets this one to null, but not the POI uid below it.
    /// </summary>
    public static ConfigRecipeItem BuildUpgradeMissingRes { get; private set; }
    public static string BuildUpgradeMissingResPoiUID { get; private set; }

    /// <summary>
    /// Asserts that every serialized reference is wired, then records the buy buttons' original
    /// colours.
    /// </summary>
    protected void Awake()
    {
        DebugUtils.Assert(m_popupTitle != null, "m_popupTitle");
        DebugUtils.Assert(m_imageMission != null, "m_imageMission");
        DebugUtils.Assert(m_missionName != null, "m_missionName");
        DebugUtils.Assert(m_productionName != null, "m_productionName");
        DebugUtils.Assert(m_inventoryResourceImage != null, "m_resourceImage");
        DebugUtils.Assert(m_resourceBar != null, "m_resourceBar");
        DebugUtils.Assert(m_resourceTimer != null, "m_resourceTimer");
        DebugUtils.Assert(m_stockAmount != null, "m_stockAmount");
        DebugUtils.Assert(m_youHave != null, "m_youHave");
        DebugUtils.Assert(m_buyButton != null, "m_buyButton");
        DebugUtils.Assert(m_buyButtonText != null, "m_buyButtonText");
        DebugUtils.Assert(m_buyButtonPrice != null, "m_buyButtonPrice");
        DebugUtils.Assert(m_buyButtonImage != null, "m_buyButtonImage");
        DebugUtils.Assert(m_buyAllButton != null, "m_buyAllButton");
        DebugUtils.Assert(m_buyAllButtonText != null, "m_buyAllButtonText");
        DebugUtils.Assert(m_buyAllButtonImage != null, "m_buyAllButtonImage");
        DebugUtils.Assert(m_buyAllButtonPrice != null, "m_buyAllButtonPrice");
        DebugUtils.Assert(m_getNowButtonText != null, "m_getNowButtonText");
        DebugUtils.Assert(m_stormTimerText != null, "m_stormTimerText");
        DebugUtils.Assert(m_nextBatchReadyText != null, "m_nextBatchReadyText");

        DebugUtils.Assert(m_upgradeBuildTitle != null, "m_upgradeBuildTitle");
        DebugUtils.Assert(m_nextUpgradeText != null, "m_nextUpgradeText");
        DebugUtils.Assert(m_prefabResourceItem != null, "m_prefabResourceItem");
        DebugUtils.Assert(m_upgradeResource != null, "m_upgradeResource");
        DebugUtils.Assert(m_capacityFrom != null, "m_capacityFrom");
        DebugUtils.Assert(m_capacityTo != null, "m_capacityTo");
        DebugUtils.Assert(m_buildResource != null, "m_buildResource");
        DebugUtils.Assert(m_nextBuildText != null, "m_nextBuildText");
        DebugUtils.Assert(m_buildResourceImage != null, "m_buildResourceImage");
        DebugUtils.Assert(m_walletCostImage != null, "m_walletCostImage");
        DebugUtils.Assert(m_walletCostAmount != null, "m_walletCostAmount");

        m_buyButtonTextColor = m_buyButtonText.color;
        m_buyAllButtonTextColor = m_buyAllButtonText.color;
        m_buyButtonPriceColor = m_buyButtonPrice.color;
        m_buyAllButtonPriceColor = m_buyAllButtonPrice.color;
        m_buyButtonImageColor = m_buyButtonImage.color;
        m_buyAllButtonImageColor = m_buyAllButtonImage.color;
        BuildUpgradeMissingRes = null;
    }

    protected void OnEnable()
    {
        // Returns before subscribing if the application or tutorial singleton does not exist yet.
        if (!SingletonMonoPersistent<GameApplication>.Created || !SingletonMono<TutorialManager>.Created)
        {
            return;
        }

        // The component can become enabled under other layouts. Setup runs only when the
        // production popup is the current layout.
        if (!UIShowHide.CurrentLayout.Equals("productionPopUp"))
        {
            return;
        }

        // Init needs the node id, so it must be set before Init runs.
        m_nodeID = MapNode.ClickedNode;
        Init();

        // These subscriptions are undone in OnDisable, and starting the timer here lets Update
        // begin its periodic refresh.
        UIMapEvents.OnArriveAtNode += OnArriveAtNode;
        UIMapEvents.OnUpdateInventory += OnUpdateInventory;
        m_lastUpdateTime = Time.time;

        //tutorial
        if (SingletonMono<MapMain>.Created && !m_tutorialPushed && UIShowHide.CurrentLayout == "productionPopUp")
        {
            // The production types are mutually exclusive, so at most one of these three pushes
            // runs, and its result becomes m_tutorialPushed.
            if (m_productionType == ProductionNodeType.Shelter ||
                m_productionType == ProductionNodeType.BuiltShelter)
            {
                m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.shelter_tutorial");
                // The shelter start step fires only if the push succeeded and the convoy is
                // standing at this node.
                if (m_tutorialPushed && StateConvoy.Inst.CurrentNode == m_nodeID)
                {
                    TutorialEvents.NotifyTutorialTrigger("mt.shelter.start");
                }
            }
            if (m_productionType == ProductionNodeType.Factory ||
                m_productionType == ProductionNodeType.BuiltFactory)
            {
                m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.factory_tutorial");
            }
            if (m_productionType == ProductionNodeType.Mine ||
                m_productionType == ProductionNodeType.BuiltMine)
            {
                m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.mine_tutorial");
            }
        }
    }

    protected void OnDisable()
    {
        // If either singleton is gone, this returns before unsubscribing or popping the tutorial.
        if (!SingletonMonoPersistent<GameApplication>.Created || !SingletonMono<TutorialManager>.Created)
        {
            return;
        }

        UIMapEvents.OnArriveAtNode -= OnArriveAtNode;
        UIMapEvents.OnUpdateInventory -= OnUpdateInventory;
        // Restores the sentinel so Update stops refreshing.
        m_lastUpdateTime = float.MaxValue;

        //tutorial
        if (SingletonMono<MapMain>.Created && m_tutorialPushed)
        {
            if (m_productionType == ProductionNodeType.Shelter ||
                m_productionType == ProductionNodeType.BuiltShelter)
            {
                TutorialEvents.NotifyTutorialPop("tc.shelter_tutorial");
                m_tutorialPushed = false;
            }
        }

        if (SingletonMono<MapMain>.Created && m_tutorialPushed)
        {
            if (m_productionType == ProductionNodeType.Factory ||
                m_productionType == ProductionNodeType.BuiltFactory)
            {
                TutorialEvents.NotifyTutorialPop("tc.factory_tutorial");
                m_tutorialPushed = false;
            }
        }

        if (SingletonMono<MapMain>.Created && m_tutorialPushed)
        {
            if (m_productionType == ProductionNodeType.Mine ||
                m_productionType == ProductionNodeType.BuiltMine)
            {
                TutorialEvents.NotifyTutorialPop("tc.mine_tutorial");
                m_tutorialPushed = false;
            }
        }

        // Lets the map node re-evaluate its own production type after any build or upgrade done in
        // the popup.
        m_mapNode.SetProductionType();
    }

    private void Update()
    {
        if (SingletonMonoPersistent<GameApplication>.Created)
        {
            // Refreshes once more than 0.9 s has passed since the last refresh. For example, if
            // the popup is enabled at t = 10.0, the first refresh comes on the first frame after t
            // = 10.9.
            if (Time.time - m_lastUpdateTime > 0.9f)
            {
                m_lastUpdateTime = Time.time;
                Init();
            }

            // Escape closes the popup through CloseClicked unless the map layout is already
            // current.
            if (UIShowHide.CurrentLayout != "map" && Input.GetKeyDown(KeyCode.Escape))
            {
                CloseClicked();
            }
        }
    }

    private void Init()
    {
        if (string.IsNullOrEmpty(m_nodeID))
        {
            return;
        }

        // The node must be found before SetProductionType runs, because SetProductionType reads
        // m_mapNode.ID.
        m_mapNode = SingletonMono<MapNodeManager>.Instance.FindNode(m_nodeID);
        m_statePOI = StatePointsOfInterest.Inst.FindByNode(m_nodeID);
        m_layers.Clear();
        SetProductionType();

        InitHeader();

        // The POI uid and production config are updated only for a POI with a production id.
        if (m_statePOI != null && !string.IsNullOrEmpty(m_statePOI.ProductionID))
        {
            m_poiUID = m_statePOI.UID;
            m_configProduction = ConfigManager.Instance.ConfigData.GetProduction(
                m_statePOI.ProductionID, m_statePOI.Level, true);
        }

        // Unbuilt nodes show the build section. Built nodes show the inventory, upgrade and storm
        // sections instead.
        switch(m_productionType)
        {
            case ProductionNodeType.Shelter:
                InitShelter();
                InitBuildResource();
                InitBuild();
                break;
            case ProductionNodeType.BuiltShelter:
                InitShelter();
                InitInventory();
                InitUpgrade();
                InitStorm();
                break;
            case ProductionNodeType.Factory:
                InitFactory();
                InitBuildResource();
                InitBuild();
                break;
            case ProductionNodeType.BuiltFactory:
                InitFactory();
                InitUpgrade();
                InitInventory();
                InitStorm();
                break;
            case ProductionNodeType.Mine:
                InitMine();
                InitBuildResource();
                InitBuild();
                break;
            case ProductionNodeType.BuiltMine:
                InitMine();
                InitUpgrade();
                InitInventory();
                InitStorm();
                break;
        }

        // Hands this component, along with the layer set just built, to the show/hide routine.
        UIShowHideChildren.ShowHideChildren(this);
    }

    private void InitHeader()
    {
        m_missionUID = null;

        // The localisation key is "tr.node." plus the node id. A level suffix is added when the
        // level is above 0, for example level 3 gives "<name> - <lvl> 3".
        string productionNameKey = "tr.node." + m_nodeID;
        if (LS.IsValidKey(productionNameKey))
		{
            m_productionName.text = LS.Format(productionNameKey) + (m_statePOI.Level > 0 ? (" - " + LS.Format("tr.lvl") + " " + m_statePOI.Level.ToString()) : string.Empty);
		}
		else
		{
            m_productionName.text = string.Empty;
        }

        ConfigTask configMission;
        // Gives both the mission config and its uid. The uid is what GotoMissionClicked later
        // flashes.
        SingletonMono<MapNodeManager>.Instance.GetMissionIndicators(m_nodeID, out configMission, out m_missionUID);

        // The mission icon, its name and the Mission layer are shown only when a mission exists
        // and its icon is not the Missing placeholder.
        if (configMission != null && configMission.NotificationIcon != UIPaths.Missing)
        {
            m_imageMission.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + configMission.NotificationIcon);
            m_imageMission.gameObject.SetActiveIfNotActive(true);
            m_missionName.text = LS.Format(configMission.Description);

            m_layers.Add(Mission);
        }
        else
        {
            m_imageMission.gameObject.SetActiveIfNotActive(false);
            m_missionName.text = string.Empty;
        }
    }

    /// <summary>
    /// A built shelter adds its own layer plus Capacity, and an unbuilt one adds UnbuiltShelter.
    /// InitFactory and InitMine follow the same pattern.
    /// </summary>
    private void InitShelter()
    {
        if (m_productionType == ProductionNodeType.BuiltShelter)
        {
            m_layers.Add(Shelter);
            m_layers.Add(Capacity);
        }
        else
        {
            m_layers.Add(UnbuiltShelter);
        }

        m_popupTitle.text = LS.Get("tr.ui.production_popup_title_shelter");
    }

    private void InitFactory()
    {
        if (m_productionType == ProductionNodeType.BuiltFactory)
        {
            m_layers.Add(Factory);
            m_layers.Add(Capacity);
        }
        else
        {
            m_layers.Add(UnbuiltFactory);
        }

        m_popupTitle.text = LS.Get("tr.ui.production_popup_title_factory");
    }

    private void InitMine()
    {
        if (m_productionType == ProductionNodeType.BuiltMine)
        {
            m_layers.Add(Mine);
            m_layers.Add(Capacity);
        }
        else
        {
            m_layers.Add(UnbuiltMine);
        }

        m_popupTitle.text = LS.Get("tr.ui.production_popup_title_mine");
    }

    /// <summary>
    /// Shows the icon of the resource the node would produce in the build section. It is skipped
    /// when there is no POI or config.
    /// </summary>
    private void InitBuildResource()
    {
        if (m_statePOI != null && m_configProduction != null)
        {
            ConfigItem item = ConfigManager.Instance.ConfigData.GetItem(m_configProduction.ProducedResource);
            m_buildResourceImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(
                UIPaths.MAP_UI_INVENTORY + item.InventoryIcon);
        }
    }

    /// <summary>
    /// Fills the stock, timer and collect/buy buttons of a built node, and picks which button layer
    /// to show from stock, price, convoy position and fuel.
    /// </summary>
    private void InitInventory()
    {
        int youhave = 0;
        m_layers.Add(Inventory);
        m_buyButtonText.text = LS.Get("tr.ui.production_popup_getone");
        m_buyAllButtonText.text = LS.Get("tr.ui.production_popup_getall");

        if (m_statePOI != null && m_configProduction != null)
        {
            ConfigItem item = ConfigManager.Instance.ConfigData.GetItem(m_configProduction.ProducedResource);

            m_buildResourceImage.sprite = m_inventoryResourceImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(
                UIPaths.MAP_UI_INVENTORY + item.InventoryIcon);

            // A negative value empties the bar. Otherwise the bar shows elapsed progress: with
            // ProductionTime 600 and 150 s left, the fill is 1 - 150/600 = 0.75.
            int secs = m_statePOI.GetSecondsToNextProduction();
            if (secs < 0)
            {
                m_resourceBar.fillAmount = 0f;
            }
            else
            {
                m_resourceBar.fillAmount = 1f - ((float)secs / m_configProduction.ProductionTime);
            }

            bool readyToCollect;
            m_resourceTimer.text = MapNode.GetResourceTimer(m_statePOI, m_configProduction, out readyToCollect);
            m_resourceTimer.enabled = true;

            int amount = m_statePOI.GetTrueAmount();
            // Shown as "stock/capacity", for example "18/20".
            m_stockAmount.text = amount + "/" + m_configProduction.MaxCapacity;

            // At full capacity a fixed text is shown. Otherwise the next batch is
            // min(ProducedAmount, MaxCapacity - amount); for example, producing 5 with 18 of 20
            // stored gives 2.
            if (m_configProduction.MaxCapacity == amount)
            {
                m_nextBatchReadyText.text = LS.Get("tr.ui.shelter_popup_produces");
            }
            else
            {
                int nextBatch = Mathf.Min(m_configProduction.ProducedAmount, m_configProduction.MaxCapacity - amount);
                m_nextBatchReadyText.text = LS.Format("tr.ui.shelter_popup_produces_0", nextBatch);
            }
            
            int amountPerItem = 0;
            // When there is a purchase cost, its resource icon is shared by the wallet and both
            // buy buttons. The wallet layer and youhave are filled only for a price above 0.
            ConfigRecipeItem cost = m_configProduction.GetPurchaseCost();
            if (cost != null)
            {
                ConfigItem costResource = ConfigManager.Instance.ConfigData.GetItem(cost.m_resourceID);
                m_walletCostImage.sprite = m_buyButtonImage.sprite = m_buyAllButtonImage.sprite =
                    SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + costResource.InventoryIcon);

                amountPerItem = cost.m_amount;
                m_buyButtonPrice.text = amountPerItem.ToString();

                if (amountPerItem > 0)
                {
                    youhave = StateInventory.Inst.GetAmount(cost.m_resourceID);
                    m_walletCostAmount.text = youhave.ToString();
                    m_layers.Add(Wallet);
                }
            }

            bool canCollect = false;
            bool canCollectAll = false;
            bool canCollectButton = false;
            // Button layers are chosen only when the convoy is at this node. Away from the node, a
            // free production shows CantCollectButtons and a priced one adds no button layer.
            if (StateConvoy.Inst.CurrentNode == m_nodeID)
            {
                if (amountPerItem > 0)
                {
                    // A priced output first shows TankFullButtons if the output is fuel and the
                    // tank is full. Otherwise it shows GetButtons, which are usable only if
                    // something is in stock.
                    if (item.ID == UIPaths.ItemFuel && StateConvoy.Inst.Fuel >= ConfigConsts.Inst.MaxFuel)
                    {
                        m_layers.Add(TankFullButtons);
                    }
                    else
                    {
                        m_layers.Add(GetButtons);
                        if (amount > 0)
                        {
                            canCollect = true;
                        }
                        canCollectButton = true;
                    }
                }
                else
                {
                    // The free output checks, in order: full fuel tank, then stock to collect,
                    // then GetNow unless the output is fuel or coins or the node is a built mine,
                    // and finally CantCollect.
                    if (item.ID == UIPaths.ItemFuel && StateConvoy.Inst.Fuel >= ConfigConsts.Inst.MaxFuel)
                    {
                        m_layers.Add(TankFullButtons);
                    }
                    else if (amount > 0)
                    {
                        m_layers.Add(CollectButtons);
                    }
                    else if (item.ID != UIPaths.ItemFuel && item.ID != UIPaths.ItemCoins && 
                        m_productionType != ProductionNodeType.BuiltMine)
                    {
                        m_layers.Add(GetNowButtons);
                    }
                    else
                    {
                        m_layers.Add(CantCollectButtons);
                    }
                }
            }
            else
            {
                if (amountPerItem == 0)
                {
                    m_layers.Add(CantCollectButtons);
                }
            }

            // Filled whether or not the GetNow layer is shown, using the premium amount the POI
            // reports for an instant collect.
            m_getNowButtonText.text = LS.Format("tr.ui.shelter_popup_getnow", 
                m_statePOI.GetRequiredPremiumForCollect());

            // Shows how much of the produced item the player already holds, which is the number
            // BuyClicked animates.
            m_youHave.text = StateInventory.Inst.GetAmount(item.ID).ToString();
            // A free output has no limit. Otherwise the limit is how many units the wallet
            // affords, for example 250 held at 30 each gives 8.
            int maxAmount = (amountPerItem == 0) ? int.MaxValue : (youhave / amountPerItem);

            // Fuel is further capped to the space left in the tank: with MaxFuel 100 and Fuel 95,
            // min(8, 5) = 5.
            if (item.ID == UIPaths.ItemFuel && StateConvoy.Inst.Fuel < ConfigConsts.Inst.MaxFuel)
            {
                maxAmount = Mathf.Min(maxAmount, (ConfigConsts.Inst.MaxFuel - StateConvoy.Inst.Fuel));
            }

            // If not even one unit can be afforded or stored, both buttons are disabled.
            if (maxAmount <= 0)
            {
                maxAmount = 0;
                canCollect = false;
            }

            m_buyButton.interactable = canCollect;
            m_buyAllButton.interactable = canCollect;
            // When collecting is possible this is the smaller of the limit and the stock, for
            // example min(5, 12) = 5. Otherwise it is the full stock.
            m_allAmount = canCollect ? Mathf.Min(maxAmount, amount) : amount;

            if (canCollectButton)
            {
                m_layers.Add(GetAll);
                // The total price is left blank when it is 0. The label becomes "get N" when the
                // limit is below the stock and not 1: a stock of 12 with limit 5 gives "get 5",
                // while limit 1 keeps "get all".
                m_buyAllButtonPrice.text = (m_allAmount * amountPerItem) == 0 ? string.Empty : ((m_allAmount * amountPerItem).ToString());
                m_buyAllButtonText.text = maxAmount < amount && Mathf.Min(amount, maxAmount) != 1 ? 
                    LS.Format("tr.ui.production_popup_get_0", maxAmount) : LS.Get("tr.ui.production_popup_getall");
                canCollectAll = canCollect;
            }

            // Unusable buttons are painted in DisabledColor, and usable ones get back the colours
            // captured in Awake.
            m_buyButtonText.color = canCollect ? m_buyButtonTextColor : DisabledColor;
            m_buyButtonPrice.color = canCollect ? m_buyButtonPriceColor : DisabledColor;
            m_buyButtonImage.color = canCollect ? m_buyButtonImageColor : DisabledColor;

            m_buyAllButtonText.color = canCollectAll ? m_buyAllButtonTextColor : DisabledColor;
            m_buyAllButtonPrice.color = canCollectAll ? m_buyAllButtonPriceColor : DisabledColor;
            m_buyAllButtonImage.color = canCollectAll ? m_buyAllButtonImageColor : DisabledColor;
        }
    }

    /// <summary>
    /// Shows the next level's capacity and the upgrade state. The Upgrade layer is added only when
    /// capacity actually changes, but CapacityTo is added whenever a next level exists.
    /// </summary>
    private void InitUpgrade()
    {
        m_upgradeBuildTitle.text = LS.Format("tr.ui.shelter_popup_upgrade_capacity_0", m_configProduction.Level + 1);

        if (m_configProduction != null && !string.IsNullOrEmpty(m_configProduction.UpgradeCost))
        {
            ConfigProduction nextProduction = ConfigManager.Instance.ConfigData.GetProduction(
                m_statePOI.ProductionID, m_statePOI.Level + 1, false);

            if (nextProduction != null)
            {
                InitBuildUpgradeCost(m_upgradeResource);
                bool showUpgrade = nextProduction.MaxCapacity != m_configProduction.MaxCapacity;
                m_capacityFrom.text = m_configProduction.MaxCapacity.ToString();
                m_capacityTo.text = nextProduction.MaxCapacity.ToString();
                m_layers.Add(CapacityTo);

                if (showUpgrade)
                {
                    m_layers.Add(Upgrade);
                }                

                // A player level below MinUpgradeLevel adds both lock layers. A convoy at another
                // node adds only LockUpgrade. Otherwise CanBuildOrUpgrade chooses between
                // CanUpgrade and CantUpgrade.
                if (m_configProduction.MinUpgradeLevel > StateData.Inst.Level)
                {
                    m_layers.Add(LockUpgrade);
                    m_layers.Add(LockUpgradeLevel);
                }
                else if (StateConvoy.Inst.CurrentNode != m_nodeID)
                {
                    m_layers.Add(LockUpgrade);
                }
                else
                {
                    if (m_configProduction.CanBuildOrUpgrade())
                    {
                        m_layers.Add(CanUpgrade);
                    }
                    else
                    {
                        m_layers.Add(CantUpgrade);
                    }
                }

                // Shows the player level required to unlock the upgrade.
                m_nextUpgradeText.text = m_configProduction.MinUpgradeLevel.ToString();
            }
        }
    }

    /// <summary>
    /// The title uses the factory text only for Factory, so Mine and Shelter both get the mine
    /// text. The lock and can/can't logic mirrors InitUpgrade, using the Build layers.
    /// </summary>
    private void InitBuild()
    {
        m_upgradeBuildTitle.text = m_productionType == ProductionNodeType.Factory ?
            LS.Format("tr.ui.production_popup_build_factory") : LS.Format("tr.ui.production_popup_build_mine");

        if (m_configProduction != null && !string.IsNullOrEmpty(m_configProduction.UpgradeCost))
        {
            // Building means moving to the next level's config, so the section appears only when
            // such a level exists.
            ConfigProduction productionGO = ConfigManager.Instance.ConfigData.GetProduction(
                m_statePOI.ProductionID, m_statePOI.Level + 1, false);

            if (productionGO != null)
            {
                InitBuildUpgradeCost(m_buildResource);
                m_layers.Add(Build);

                if (m_configProduction.MinUpgradeLevel > StateData.Inst.Level)
                {
                    m_layers.Add(LockBuild);
                    m_layers.Add(LockBuildLevel);
                }
                else if (StateConvoy.Inst.CurrentNode != m_nodeID)
                {
                    m_layers.Add(LockBuild);
                }
                else
                {
                    if (m_configProduction.CanBuildOrUpgrade())
                    {
                        m_layers.Add(CanBuild);
                    }
                    else
                    {
                        m_layers.Add(CantBuild);
                    }
                }
                m_nextBuildText.text = m_configProduction.MinUpgradeLevel.ToString();
            }
        }
    }

    /// <summary>
    /// Expects exactly one cost item. It replaces any previous entries under the parent with one
    /// item that shows the held and required amounts.
    /// </summary>
    private void InitBuildUpgradeCost(GameObject parent)
    {
        ConfigRecipeItem[] costs = m_configProduction.GetCostItems();
        DebugUtils.Assert(costs.Length == 1, "costs?");
        ConfigItem item = ConfigData.Inst.GetItem(costs[0].m_resourceID);
        int amount = StateInventory.Inst.GetAmount(item.ID);

        // Children are destroyed immediately and indices shift as they go. Walking from the last
        // index down keeps the remaining indices valid.
        for (int i = parent.transform.childCount - 1; i >= 0; --i)
        {
            UnityEngine.Object.DestroyImmediate(parent.transform.GetChild(i).gameObject);
        }

        UIResourceItem resourceGO = UnityEngine.Object.Instantiate(m_prefabResourceItem);
        resourceGO.Init(item, amount, costs[0].m_amount);
        // Passing false keeps the item's local layout instead of preserving its world position
        // under the new parent.
        resourceGO.gameObject.GetComponent<RectTransform>().SetParent(parent.transform, false);
    }

    /// <summary>
    /// Adds the Storm layer only for tradable output on a node under storm with time left. The
    /// remaining time is cut to whole seconds for display.
    /// </summary>
    private void InitStorm()
    {
        bool isTradable = false;
        if (m_statePOI != null)
        {
            isTradable = Array.IndexOf(UIPaths.ItemTrade, m_configProduction.ProducedResource) != -1;
        }

        if (isTradable && m_mapNode.IsUnderStorm)
        {
            DebugUtils.Assert(m_stormTimerText != null, "m_stormTimerText");
            float timeLeft = m_mapNode.GetLongestStormTime();

            if (timeLeft > 0f)
            {
                m_layers.Add(Storm);
                m_stormTimerText.text = Utilities.TimeToLocalizedString((int)timeLeft);
            }
        }
    }

    /// <summary>
    /// Both event handlers simply rebuild the whole popup for the current node.
    /// </summary>
    public void OnArriveAtNode(string node)
    {
        Init();
    }

    public void OnUpdateInventory()
    {
        Init();
    }

    /// <summary>
    /// Collects one unit and pulses the held-amount text to 1.15 scale and back over 0.4 s. The
    /// inventory notification then triggers Init through OnUpdateInventory.
    /// </summary>
    public void BuyClicked()
    {
        if (m_tutorialPushed)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.shelter.start");
        }

        TutorialEvents.NotifyTutorialTryTrigger("mt.collect_shelter_popup");

        SingletonMono<UIMap>.Instance.ClickSound();       
        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource, 1f);

        GameCollectProdcutionByUid.DoIt(m_poiUID, 1, 0);

        LeanTween.scale(m_youHave.rectTransform, Vector3.one * 1.15f, 0.4f).setLoopPingPong(1).setEase(LeanTweenType.easeInElastic);
        UIMapEvents.NotifyUpdateInventory();
    }

    /// <summary>
    /// Collects the quantity computed by the last Init, not one recomputed at click time.
    /// </summary>
    public void BuyAllClicked()
    {
        if (m_tutorialPushed)
        {
            TutorialEvents.NotifyTutorialCompleted("mt.shelter.start");
        }

        TutorialEvents.NotifyTutorialTryTrigger("mt.collect_shelter_popup");

        SingletonMono<UIMap>.Instance.ClickSound();
        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource, 1f);
        GameCollectProdcutionByUid.DoIt(m_poiUID, m_allAmount, 0);
        UIMapEvents.NotifyUpdateInventory();
    }

    /// <summary>
    /// Collects like Get All, then leaves the popup through the "back" layout.
    /// </summary>
    public void CollectClicked()
    {
        BuyAllClicked();
        UIShowHide.AuxChangeLayout("back", true);
    }

    /// <summary>
    /// Does not collect anything itself; it opens the "confirmCollect" layout. The POI lookup
    /// serves only the assertion.
    /// </summary>
    public void GetNowClicked()
    {
        StatePOI poi = StatePointsOfInterest.Inst.FindByNode(m_nodeID);
        DebugUtils.Assert(poi != null, "statepoi is null");
        SingletonMono<UIMap>.Instance.ClickSound();
        UIShowHide.AuxChangeLayout("confirmCollect", true);
        UIMapEvents.NotifyUpdateInventory();
    }

    /// <summary>
    /// Runs only with exactly one cost item. After the upgrade command, the map node re-evaluates
    /// its type so an unbuilt node can show as built.
    /// </summary>
    public void UpgradeClicked()
    {
        ConfigRecipeItem[] costs = m_configProduction.GetCostItems();
        DebugUtils.DevAssert(costs.Length == 1, "costs");

        if (costs.Length == 1)
        {
            SingletonMono<UIMap>.Instance.ClickSound();
            GameUpgradeProductionByUid.DoIt(m_poiUID, costs[0], 0);
            m_mapNode.SetProductionType();
            UIMapEvents.NotifyUpdateInventory();
        }
    }

    /// <summary>
    /// Building runs through the same upgrade command as upgrading, moving the node from its
    /// current level to the next.
    /// </summary>
    public void BuildClicked()
    {
        UpgradeClicked();        
    }

    /// <summary>
    /// Stores the single cost item and this POI's uid in the static properties before opening the
    /// missing-resources popup, which reads them.
    /// </summary>
    public void MissingResClicked()
    {
        ConfigRecipeItem[] costs = m_configProduction.GetCostItems();
        DebugUtils.DevAssert(costs.Length == 1, "costs");

        if(costs.Length == 1)
        {
            SingletonMono<UIMap>.Instance.ClickSound();
            BuildUpgradeMissingResPoiUID = m_poiUID;
            BuildUpgradeMissingRes = costs[0];
            UIShowHide.AuxChangeLayout("productionMissingResourcesPopUp", true);
        }
    }

    /// <summary>
    /// Returns without action if no mission uid was found by the last InitHeader.
    /// </summary>
    public void GotoMissionClicked()
    {
        DebugUtils.Assert(m_missionUID != null, "mission id can't be null");

        if(m_missionUID == null)
        {
            return;
        }

        SingletonMono<UIMap>.Instance.ClickSound();
        UIShowHide.AuxChangeLayout("missions", true);
        UIMapEvents.NotifyUIFlashNextFrame(m_missionUID);
    }

    /// <summary>
    /// Switching to the map layout also stops Update's Escape handling.
    /// </summary>
    public void CloseClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        UIShowHide.AuxChangeLayout("map", true);
    }

    /// <summary>
    /// Output in the crafting-resource or trade lists counts as crafting. Non-crafting output is
    /// always a mine; crafting output is a shelter without a collection cost and a factory with
    /// one. MaxCapacity of 0 or less marks the unbuilt variant, and a missing node, POI or config
    /// leaves the type unchanged.
    /// </summary>
    private void SetProductionType()
    {
        if (m_mapNode != null && m_mapNode.ID != null)
        {
            StatePOI poi = StatePointsOfInterest.Inst.FindByNode(m_mapNode.ID);
            if (poi != null && !string.IsNullOrEmpty(poi.ProductionID))
            {
                ConfigProduction configProduction = ConfigManager.Instance.ConfigData.GetProduction(
                    poi.ProductionID, poi.Level, true);

                if (configProduction != null)
                {
                    bool craftingResource = Array.IndexOf(UIPaths.ItemCraftingResource, configProduction.ProducedResource) != -1 ||
                        Array.IndexOf(UIPaths.ItemTrade, configProduction.ProducedResource) != -1;

                    if(string.IsNullOrEmpty(configProduction.CollectionCost))
                    {
                        if(!craftingResource)
                        {
                            m_productionType = configProduction.MaxCapacity <= 0 ? ProductionNodeType.Mine : ProductionNodeType.BuiltMine;
                        }
                        else
                        {
                            m_productionType = configProduction.MaxCapacity <= 0 ? ProductionNodeType.Shelter : ProductionNodeType.BuiltShelter;
                        }
                    }
                    else if (!craftingResource)
                    {
                        m_productionType = configProduction.MaxCapacity <= 0 ? ProductionNodeType.Mine : ProductionNodeType.BuiltMine;
                    }
                    else
                    {
                        m_productionType = configProduction.MaxCapacity <= 0 ? ProductionNodeType.Factory : ProductionNodeType.BuiltFactory;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Explicit interface implementation that returns this component's own GameObject.
    /// </summary>
    GameObject UIShowHideChildrenLayerIfc.gameObject
    {
        get { return gameObject; }
    }
}
