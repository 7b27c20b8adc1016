/*
 * Runs one popup for three map layouts: a city market, a battle preview and an ambush choice.
 * OnEnable subscribes to map events and, for those three layouts, hides every section, requests
 * weather and market data, then calls Init. Init picks the node, then sends control to InitCity,
 * InitBattle or InitAmbush, which fill the header, sell rows, vehicle previews and rewards. Map
 * events and a half-second timer in Update run Init again. The button handlers use state that Init
 * cached (node, POI, market rows, mission). OnDisable unsubscribes, frees the preview textures and
 * pops the tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class UICityBattlePopup : MonoBehaviour, UIShowHideChildrenLayerIfc
{
	/// <summary>
	/// Layer names gathered during Init; the popup passes itself to
	/// UIShowHideChildren.ShowHideChildren at the end of Init. Only InitHeader adds a name here,
	/// the mission layer, when the node has a mission indicator.
	/// </summary>
	public HashSet<string> Layers
	{
		get { return m_layers; }
	}

	/// <summary>
	/// Number of reward icon and amount slots; Awake checks this many entries, and InitRewards
	/// fills at most this many, with fame taking the next free slot.
	/// </summary>
	private const int NumRewardResources = 3;

	/// <summary>
	/// Shared tweakable label; InitBattle writes "BattleID:CombatMapID" into it together with the
	/// debug text.
	/// </summary>
	public static TweakableLabel sm_twBattleText = new TweakableLabel("Info.Battle", "<none>");


	[SerializeField]
	[Header("Header stuff")]
	private Image m_headerImage;

	[SerializeField]
	private GameObject m_enemyIndicator;

	[SerializeField]
	private Text m_enemyLevel;

	[SerializeField]
	private Image m_imageMission;

	[SerializeField]
	private Image m_shelterHeaderResource;

	[SerializeField]
	private Text m_pveLocationName;

	[SerializeField]
	private GameObject m_pveHeader;

	[SerializeField]
	private Text m_pvpName;

	[SerializeField]
	private GameObject m_pvpNameContainer;

	[SerializeField]
	private GameObject m_enemyTitle;

	[SerializeField]
	private Text m_pvpFame;

	[SerializeField]
	private Image m_enemyIcon;


	[SerializeField]
	[Header("City stuff")]
	private GameObject m_cityGroup;

	[SerializeField]
	private GameObject m_sellTitles;

	[SerializeField]
	private UICitySellHelper m_sellPanel;

	[SerializeField]
	private Text m_walletCash;


	[SerializeField]
	[Header("Fight stuff")]
	private GameObject m_fightGroup;

	[SerializeField]
	private GameObject m_fightRewards;

	[SerializeField]
	private GameObject m_fightSetup;

	[SerializeField]
	private GameObject m_fightButton;

	[SerializeField]
	private GameObject m_closeButton;

	[SerializeField]
	private RectTransform m_enemiesContainer;

	[SerializeField]
	private RectTransform m_friendliesContainer;

	[SerializeField]
	private RectTransform m_friendliesContainerAmbush;

	[SerializeField]
	private RectTransform m_enemyBackgrounds;

	[SerializeField]
	private RectTransform m_friendliesBackgrounds;

	[SerializeField]
	private GameObject m_playerConvoy;

	[SerializeField]
	private GameObject m_vs;

	[SerializeField]
	private Image[] m_rewardItem;

	[SerializeField]
	private Text[] m_rewardAmount;

	[SerializeField]
	private Text m_missionName;

	[SerializeField]
	private GameObject m_fightSeparator;


	[SerializeField]
	[Header("Ambush stuff")]
	private GameObject m_ambushGroup;

	[SerializeField]
	private Text m_ambushBailText;

	[SerializeField]
	private UIRewardItem m_prefabRewardItem;

	[SerializeField]
	private GameObject m_ambushWin;

	[SerializeField]
	private GameObject m_ambushLose;

	[SerializeField]
	private GameObject m_ambushBail;

	[SerializeField]
	private RectTransform m_ambushFriendliesBackgrounds;


	[Header("Debug stuff")]
	[SerializeField]
	private Text m_battleDebugText;


	/// <summary>
	/// Filled by InitHeader through GetMissionIndicators and cleared at the start of each Init;
	/// GotoMissionClicked needs it to be non-null.
	/// </summary>
	private string m_missionUID;

	/// <summary>
	/// Node the popup describes: the convoy's current node in the ambush layout, the clicked node
	/// otherwise.
	/// </summary>
	private string m_nodeID;

	/// <summary>
	/// Per-row market entries for rows where the player holds the item, null for all other rows;
	/// allocated with 7 entries on the first city refresh and reused after that.
	/// </summary>
	private StateMarketInfo[] m_marketInfo;

	/// <summary>
	/// Amount held per row when the last refresh ran; SellAllClicked sells exactly this many.
	/// </summary>
	private int[] m_marketAmount;

	/// <summary>
	/// Time after which InitCity may fade the music again; Awake sets it to the start time, so the
	/// first city refresh can fade at once.
	/// </summary>
	private float m_nextRadioPlay;

	/// <summary>
	/// UID of the enemy POI shown; passed to the start-battle and bail commands.
	/// </summary>
	private string m_poiUID;

	/// <summary>
	/// Layout that was active when the tutorial was pushed; OnDisable pops the tutorial only when
	/// it is one of the three popup layouts, then clears it.
	/// </summary>
	private string m_layout;

	/// <summary>
	/// True once a tutorial push succeeded, so repeated Init calls don't push again; reset by
	/// OnDisable after the pop.
	/// </summary>
	private bool m_tutorialPushed;

	/// <summary>
	/// Start position for the next CreateCoinFly; every CoinFly call overwrites it, so coins still
	/// waiting in Invoke spawn at the most recent button.
	/// </summary>
	private Vector3 m_coinFlyFrom;

	/// <summary>
	/// Last coin spawned; OnDisable cancels its tweens.
	/// </summary>
	private GameObject m_flyingGO;

	/// <summary>
	/// Original row colours, captured in Awake, restored by InitCity when a row becomes sellable
	/// after being greyed.
	/// </summary>
	private Color m_amountTextColor;

	private Color m_sellTextColor;

	private Color m_sellPriceTextColor;

	private Color m_sellImageColor;

	private Color m_sellAllTextColor;

	private Color m_sellAllPriceTextColor;

	private Color m_sellAllImageColor;

	/// <summary>
	/// float.MaxValue while disabled, so Time.time minus it is hugely negative and Update's
	/// periodic refresh cannot fire; OnEnable sets it to the current time.
	/// </summary>
	private float m_lastUpdateTime = float.MaxValue;

	/// <summary>
	/// Every texture AddVehicle created; these belong to this popup and OnDisable destroys them.
	/// </summary>
	private List<Texture2D> m_vehicleTextures = new List<Texture2D>();

	/// <summary>
	/// Textures free for reuse during one vehicle rebuild; InitFightVehicles refills it from
	/// m_vehicleTextures and AddVehicle takes from it before creating new ones.
	/// </summary>
	private List<Texture2D> m_vehicleTexturePool = new List<Texture2D>();

	/// <summary>
	/// New coin animations are ignored until this time, which is when the previous batch finishes
	/// spawning.
	/// </summary>
	private float m_nextCoinFly = float.MinValue;

	/// <summary>
	/// Healthbar objects of damaged friendly vehicles, toggled by BlinkHealthbars; cleared only in
	/// OnDisable.
	/// </summary>
	private List<GameObject> m_activeHealthbars = new List<GameObject>();

	private HashSet<string> m_layers = new HashSet<string>();

	/// <summary>
	/// Layer name added to Layers when a mission indicator is shown.
	/// </summary>
	private readonly string Mission = "mission";

	/// <summary>
	/// Checks that every serialized reference, and the first NumRewardResources reward slots, are
	/// assigned, then records the sell panel's row-0 colours so greyed rows can be restored later.
	/// </summary>
	protected void Awake()
	{
		DebugUtils.Assert(m_headerImage != null, "m_headerImage");
		DebugUtils.Assert(m_enemyIndicator != null, "m_enemyIndicator");
		DebugUtils.Assert(m_enemyLevel != null, "m_enemyLevel");
		DebugUtils.Assert(m_imageMission != null, "m_imageMission");
		DebugUtils.Assert(m_shelterHeaderResource != null, "m_shelterHeaderResource");
		DebugUtils.Assert(m_pveLocationName != null, "m_pveLocationName");
		DebugUtils.Assert(m_pveHeader != null, "m_pveHeader");
		DebugUtils.Assert(m_pvpName != null, "m_pvpName");
		DebugUtils.Assert(m_pvpNameContainer != null, "m_pvpNameContainer");
		DebugUtils.Assert(m_enemyTitle != null, "m_enemyTitle");
		DebugUtils.Assert(m_pvpFame != null, "m_pvpFame");
		DebugUtils.Assert(m_enemyIcon != null, "m_enemyIcon");
		DebugUtils.Assert(m_cityGroup != null, "m_cityGroup");
		DebugUtils.Assert(m_sellTitles != null, "m_sellTitles");
		DebugUtils.Assert(m_sellPanel != null, "m_sellPanel");
		DebugUtils.Assert(m_walletCash != null, "m_walletCash");
		DebugUtils.Assert(m_fightGroup != null, "m_fightGroup");
		DebugUtils.Assert(m_fightRewards != null, "m_fightRewards");
		DebugUtils.Assert(m_fightSetup != null, "m_fightSetup");
		DebugUtils.Assert(m_fightButton != null, "m_fightButton");
		DebugUtils.Assert(m_closeButton != null, "m_closeButton");
		DebugUtils.Assert(m_enemiesContainer != null, "m_enemiesContainer");
		DebugUtils.Assert(m_friendliesContainer != null, "m_friendliesContainer");
		DebugUtils.Assert(m_enemyBackgrounds != null, "m_enemyBackgrounds");
		DebugUtils.Assert(m_friendliesBackgrounds != null, "m_friendliesBackgrounds");
		DebugUtils.Assert(m_friendliesContainerAmbush != null, "m_friendliesContainerAmbush");
		DebugUtils.Assert(m_playerConvoy != null, "m_playerConvoy");
		DebugUtils.Assert(m_vs != null, "m_vs");
		for (int i = 0; i < NumRewardResources; i++)
		{
			DebugUtils.Assert(m_rewardItem[i] != null, "m_rewardItem");
			DebugUtils.Assert(m_rewardAmount[i] != null, "m_rewardAmount");
		}
		DebugUtils.Assert(m_missionName != null, "m_missionName");
		DebugUtils.Assert(m_fightSeparator != null, "m_fightSeparator");
		DebugUtils.Assert(m_ambushGroup != null, "m_ambushGroup");
		DebugUtils.Assert(m_ambushBailText != null, "m_ambushBailText");
		DebugUtils.Assert(m_prefabRewardItem != null, "m_prefabRewardItem");
		DebugUtils.Assert(m_ambushWin != null, "m_ambushWin");
		DebugUtils.Assert(m_ambushLose != null, "m_ambushLose");
		DebugUtils.Assert(m_ambushBail != null, "m_ambushBail");
		DebugUtils.Assert(m_ambushFriendliesBackgrounds != null, "m_ambushFriendliesBackgrounds");
		// Colours come from row 0 only and are applied to all seven rows, so every row is expected
		// to share one style.
		m_amountTextColor = m_sellPanel.AmountText[0].color;
		m_sellTextColor = m_sellPanel.SellText[0].color;
		m_sellPriceTextColor = m_sellPanel.SellPriceText[0].color;
		m_sellImageColor = m_sellPanel.SellImage[0].color;
		m_sellAllTextColor = m_sellPanel.SellAllText[0].color;
		m_sellAllPriceTextColor = m_sellPanel.SellAllPriceText[0].color;
		m_sellAllImageColor = m_sellPanel.SellAllImage[0].color;
		m_nextRadioPlay = Time.time;
		DebugUtils.Assert(m_battleDebugText != null, "m_battleDebugText");
	}

	/// <summary>
	/// Returns before subscribing when the application isn't created; OnDisable has the same guard,
	/// so subscribe and unsubscribe stay paired.
	/// </summary>
	protected void OnEnable()
	{
		if (!GameApplication.Created)
		{
			return;
		}
		UIMapEvents.OnArriveAtNode += OnArriveAtNode;
		UIMapEvents.OnUpdateInventory += OnUpdateInventory;
		UIMapEvents.OnUpdateMarketInfos += OnUpdateMarketInfos;
		UIMapEvents.OnAssetBundleLoaded += OnAssetBundleLoaded;
		UIMapEvents.OnVehiclesHealthChanged += OnVehiclesHealthChanged;
		// The handlers stay subscribed in other layouts, but the reset and the first Init happen
		// only for the three popup layouts.
		if (!(UIShowHide.CurrentLayout.Equals("cityPopUp") || UIShowHide.CurrentLayout.Equals("battlePopUp") || UIShowHide.CurrentLayout.Equals("ambushPopUp")))
		{
			return;
		}
		// Hides every section; each Init path turns back on only the sections its layout uses.
		m_headerImage.gameObject.SetActive(false);
		m_pveLocationName.gameObject.SetActive(false);
		m_sellTitles.gameObject.SetActive(false);
		m_sellPanel.gameObject.SetActive(false);
		m_fightRewards.gameObject.SetActive(false);
		m_fightSetup.gameObject.SetActive(false);
		m_fightButton.gameObject.SetActive(false);
		m_shelterHeaderResource.gameObject.SetActive(false);
		m_fightSeparator.gameObject.SetActive(false);
		m_fightGroup.SetActive(false);
		m_cityGroup.SetActive(false);
		m_ambushGroup.SetActive(false);
		m_closeButton.gameObject.SetActive(false);
		// Init runs straight away with whatever state is present; OnUpdateMarketInfos, subscribed
		// above, runs Init again whenever it is raised.
		GameGetWeatherCommand.DoIt();
		GameGetFullMarketInfoCommand.DoIt();
		Init();
		// Starts the clock for Update's half-second refresh.
		m_lastUpdateTime = Time.time;
	}

	protected void OnDisable()
	{
		if (!GameApplication.Created)
		{
			return;
		}
		UIMapEvents.OnArriveAtNode -= OnArriveAtNode;
		UIMapEvents.OnUpdateInventory -= OnUpdateInventory;
		UIMapEvents.OnUpdateMarketInfos -= OnUpdateMarketInfos;
		UIMapEvents.OnAssetBundleLoaded -= OnAssetBundleLoaded;
		UIMapEvents.OnVehiclesHealthChanged -= OnVehiclesHealthChanged;
		m_lastUpdateTime = float.MaxValue;
		// Detaches the preview textures from the RawImages before the loop below destroys them, so
		// no image keeps a destroyed texture.
		foreach (var child in m_enemiesContainer)
		{
			var rimg = ((RectTransform)child).GetComponent<RawImage>();
			if (rimg != null)
			{
				rimg.texture = null;
			}
		}
		foreach (var child in m_friendliesContainer)
		{
			var rimg = ((RectTransform)child).GetComponent<RawImage>();
			if (rimg != null)
			{
				rimg.texture = null;
			}
		}
		foreach (var child in m_friendliesContainerAmbush)
		{
			var rimg = ((RectTransform)child).GetComponent<RawImage>();
			if (rimg != null)
			{
				rimg.texture = null;
			}
		}
		// Textures made at runtime with new are not freed by dropping references, so they are
		// destroyed here. The pool only holds entries from this list, so clearing it is enough.
		foreach (Texture2D tex in m_vehicleTextures)
		{
			if (tex != null)
			{
				Destroy(tex);
			}
		}
		m_vehicleTextures.Clear();
		m_vehicleTexturePool.Clear();
		// Pops only when a push happened while one of the three popup layouts was active; the flag
		// reset lets the next enable push again.
		if (m_layout == "cityPopUp" || m_layout == "battlePopUp" || m_layout == "ambushPopUp")
		{	
			if (m_tutorialPushed)
			{
				TutorialEvents.NotifyTutorialPop("tc.city_tutorial");
				m_tutorialPushed = false;
			}
		}
		m_layout = null;
		if (m_flyingGO != null)
		{
			LeanTween.cancel(m_flyingGO);
		}
		// Ends the self-rescheduling blink chain before dropping its list.
		CancelInvoke("BlinkHealthbars");
		m_activeHealthbars.Clear();
	}

	/// <summary>
	/// Compares the convoy's current node with the node on show, not with the argument, so arrivals
	/// elsewhere don't trigger a refresh.
	/// </summary>
	public void OnArriveAtNode(string node)
	{
		if (StateConvoy.Inst.CurrentNode == m_nodeID)
		{
			Init();
		}
	}

	public void OnUpdateInventory()
	{
		Init();
	}

	public void OnUpdateMarketInfos()
	{
		Init();
	}

	public void OnVehiclesHealthChanged()
	{
		Init();
	}

	/// <summary>
	/// Same check as OnArriveAtNode: newly loaded bundles only refresh the popup while the convoy
	/// is at the node on show.
	/// </summary>
	public void OnAssetBundleLoaded()
	{
		if (StateConvoy.Inst.CurrentNode == m_nodeID)
		{
			Init();
		}
	}

	/// <summary>
	/// Refreshes at most every half second, and only in the city or production layout; the battle
	/// and ambush layouts refresh only through events. Escape returns to the map from any non-map
	/// layout except the ambush popup.
	/// </summary>
	private void Update()
	{
		if (GameApplication.Created)
		{
			// Example: last refresh at 10.0 s; the first frame after 10.5 s refreshes and stores
			// that frame's time.
			if (Time.time - m_lastUpdateTime > 0.5f)
			{
				m_lastUpdateTime = Time.time;
				if (UIShowHide.CurrentLayout == "cityPopUp" || UIShowHide.CurrentLayout == "productionPopUp")
				{
					Init();
				}
			}
			if (UIShowHide.CurrentLayout != "map")
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					if (UIShowHide.CurrentLayout != "ambushPopUp")
					{
						SingletonMono<UIMap>.Instance.ClickSound();
						UIShowHide.AuxChangeLayout("map", true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets per-refresh state, resolves the node, then builds the section for the current layout.
	/// In the battle layout, shelter nodes also get their produced-resource icon. It ends by
	/// restarting the healthbar blink if needed and applying the layers.
	/// </summary>
	private void Init()
	{
		m_layers.Clear();
		m_battleDebugText.text = string.Empty;
		m_missionUID = null;
		// Stops any running blink chain, so the restart at the end leaves exactly one.
		CancelInvoke("BlinkHealthbars");
		// An ambush always concerns the convoy's own node, while the city and battle popups
		// describe whichever node was clicked.
		if (UIShowHide.CurrentLayout == "ambushPopUp")
		{
			m_nodeID = StateConvoy.Inst.CurrentNode;
		}
		else
		{
			m_nodeID = MapNode.ClickedNode;
		}
		// With no node, Init returns before any section is built and before ShowHideChildren runs,
		// leaving Layers empty.
		if (string.IsNullOrEmpty(m_nodeID))
		{
			return;
		}
		if (UIShowHide.CurrentLayout == "cityPopUp")
		{
			InitCity();
		}
		if (UIShowHide.CurrentLayout == "battlePopUp")
		{
			InitBattle();
			ConfigNode configNode = ConfigMap.Inst.GetNode(m_nodeID);
			if (configNode != null)
			{
				if (configNode.NodeType == NodeType.Shelter)
				{
					InitShelterHeaderResource();
				}
			}
		}
		if (UIShowHide.CurrentLayout == "ambushPopUp")
		{
			InitAmbush();
		}
		if (m_activeHealthbars.Count > 0)
		{
			// A zero delay starts the blink chain right away; BlinkHealthbars then schedules
			// itself every 0.4 s.
			Invoke("BlinkHealthbars", 0f);
		}
		UIShowHideChildren.ShowHideChildren(this);
	}

	/// <summary>
	/// Flips each healthbar's active state and schedules itself again while the list is non-empty.
	/// Example: a bar shown at t is hidden at t+0.4 and shown again at t+0.8. Entries whose objects
	/// were destroyed compare equal to null and are skipped.
	/// </summary>
	private void BlinkHealthbars()
	{
		for (int i = 0; i < m_activeHealthbars.Count; i++)
		{
			if (m_activeHealthbars[i] != null)
			{
				m_activeHealthbars[i].SetActive(!m_activeHealthbars[i].activeSelf);
			}
		}
		if (m_activeHealthbars.Count > 0)
		{
			Invoke("BlinkHealthbars", 0.4f);
		}
	}

	/// <summary>
	/// Fills the shared header: the city banner, then either the rival name and fame (pvp with an
	/// enemy POI) or a title, then the enemy level and the mission indicator. A null title falls
	/// back to the localized "tr.node."+node key when that key exists; if neither exists, a warning
	/// is logged and the title stays hidden.
	/// </summary>
	private void InitHeader(string title = null, bool pvp = false)
	{
		ConfigNode cfgNode = ConfigMap.Inst.GetNode(m_nodeID);
		StatePOI poi = StatePointsOfInterest.Inst.FindFirstEnemy(m_nodeID);
		if (UIShowHide.CurrentLayout != "ambushPopUp")
		{
			// city names
			if (cfgNode != null && cfgNode.NodeType == NodeType.City)
			{
				// Example: node "ct_abc" gives MAP_UI_HEADERS + "ui_map_city_abc".
				string headerImage = UIPaths.MAP_UI_HEADERS + m_nodeID.Replace("ct_", "ui_map_city_");
				m_headerImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(headerImage);
				m_headerImage.gameObject.SetActive(true);
			}
		}
		// Clears both header variants first; the branches below turn on only the one that applies.
		m_pveHeader.SetActive(false);
		m_pvpNameContainer.gameObject.SetActive(false);
		m_enemyTitle.SetActive(false);
		if (pvp && poi != null)
		{
			m_pvpNameContainer.gameObject.SetActive(true);
			m_pvpName.text = poi.Name;
			m_pvpFame.text = poi.Fame.ToString();
			m_enemyIcon.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PANELS + UIPaths.IconPVP);
		}
		else
		{
			if (title == null)
			{
				string nodeNameKey = "tr.node." + m_nodeID;
				if (LS.IsValidKey(nodeNameKey))
				{
					title = LS.Format(nodeNameKey);
				}
			}
			if (title != null)
			{
				m_enemyTitle.SetActive(true);
				m_pveHeader.SetActive(true);
				m_pveLocationName.text = title;
				m_pveLocationName.gameObject.SetActive(true);
			}
			else
			{
				Debug.LogWarning("node has no name: " + m_nodeID, null);
			}
			if (UIShowHide.CurrentLayout == "ambushPopUp")
			{
				m_enemyIcon.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PANELS + UIPaths.IconAmbush);
			}
			else
			{
				m_enemyIcon.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PANELS + UIPaths.IconPVE);
			}
		}
		// With no enemy POI the indicator is hidden and the level text is empty.
		m_enemyIndicator.gameObject.SetActiveIfNotActive(poi != null);
		m_enemyLevel.text = poi != null ? poi.Level.ToString() : string.Empty;
		string missionName = null;
		ConfigTask mission;
		// Also sets m_missionUID, which GotoMissionClicked uses.
		SingletonMono<MapNodeManager>.Instance.GetMissionIndicators(m_nodeID, out mission, out m_missionUID);
		// A mission whose icon equals UIPaths.Missing is treated like no mission: no icon, no
		// name, no mission layer.
		if (mission != null && mission.NotificationIcon != UIPaths.Missing)
		{
			m_imageMission.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + mission.NotificationIcon);
			m_imageMission.gameObject.SetActiveIfNotActive(true);
			missionName = mission.Description;
			m_layers.Add(Mission);
		}
		else
		{
			m_imageMission.gameObject.SetActiveIfNotActive(false);
		}
		m_missionName.text = missionName == null ? string.Empty : LS.Format(missionName);
	}

	/// <summary>
	/// Builds the market view for up to seven of the node's best market entries. Each row shows the
	/// weather bonus, the unit price, the sell-all total and the amount held. The buttons are
	/// enabled only when the player holds some of the item and the convoy stands at this node. It
	/// also handles the occasional music fade and the city tutorial.
	/// </summary>
	private void InitCity()
	{
		bool enableSellButtons = false;
		InitHeader(LS.Get("tr.ui.node_popup_city_title"), false);
		m_cityGroup.SetActive(true);
		m_sellTitles.gameObject.SetActive(true);
		m_sellPanel.gameObject.SetActive(true);
		m_closeButton.gameObject.SetActive(true);
		bool[] showHighPrice;
		bool[] showLowPrice;
		string[] indicatorIds;
		UIInventoryLayout.GetPriceIndicatorsForCity(m_nodeID, out indicatorIds, out showHighPrice, out showLowPrice);
		m_walletCash.text = StateData.Inst.Wallet.Coins.ToString();
		UICitySellHelper cityHelper = m_sellPanel;
		StateMarketNode marketNode = StateMarket.Inst.FindNode(m_nodeID);
		int marketItems = 0;
		if (marketNode != null)
		{
			// Allocated once and reused; the size 7 matches the row loop, so cityHelper needs at
			// least seven rows.
			if (m_marketInfo == null)
			{
				m_marketInfo = new StateMarketInfo[7];
				m_marketAmount = new int[7];
			}
			List<StateMarketInfo> infos = marketNode.GetBestMarketInfos();
			for (int i = 0; i < 7; ++i)
			{
				// Rows past infos.Count are hidden, and their m_marketInfo entry is cleared so the
				// sell buttons do nothing.
				StateMarketInfo marketInfo = i < infos.Count ? infos[i] : null;
				bool show = marketInfo != null;
				cityHelper.Row[i].gameObject.SetActive(show);
				m_marketInfo[i] = null;
				if (show)
				{
					StateInventorySlot slot = StateInventory.Inst.Find(marketInfo.ItemID);
					ConfigItem configItem = ConfigData.Inst.GetItem(marketInfo.ItemID);
					DebugUtils.DevAssert(configItem != null, "configItem null");
					if (configItem != null)
					{
						// The weather factor becomes a percentage, and the int cast truncates
						// toward zero: factor 1.259 gives 125.9 - 100 = 25.9, so "+25%" and the
						// storm icon. Factors of 1.0 or less show no text.
						int percentage = (int)(marketInfo.WeatherPriceFactor * 100 - 100);
						cityHelper.BonusText[i].text = percentage > 0 ? "+" + percentage.ToString() + "%" : string.Empty;
						cityHelper.StormImage[i].enabled = percentage > 0;
						cityHelper.ResourceIcon[i].sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon);
						cityHelper.SellPriceText[i].text = marketInfo.BuyingPrice.ToString();
						cityHelper.SellAllPriceText[i].text = "0";
						bool canSell = false;
						if (slot != null)
						{
							// Example: holding 4 units at a buying price of 30 shows 120 as the
							// sell-all price.
							cityHelper.SellAllPriceText[i].text = (slot.Amount * marketInfo.BuyingPrice).ToString();
							cityHelper.AmountText[i].text = slot.Amount.ToString();
							canSell = slot.Amount > 0 && m_nodeID == StateConvoy.Inst.CurrentNode;
							// Entries are stored only when a slot exists, so SellClicked ignores
							// rows for items that aren't held.
							m_marketInfo[i] = marketInfo;
							m_marketAmount[i] = slot.Amount;
						}
						else
						{
							cityHelper.AmountText[i].text = "0";
						}
						cityHelper.SellButton[i].interactable = canSell;
						cityHelper.SellAllButton[i].interactable = canSell;
						if (canSell)
						{
							enableSellButtons = true;
						}
						// Rows that can't sell get a fixed grey; sellable rows get back the
						// colours captured in Awake.
						Color greyColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);
						cityHelper.AmountText[i].color = canSell ? m_amountTextColor : greyColor;
						cityHelper.SellText[i].color = canSell ? m_sellTextColor : greyColor;
						cityHelper.SellPriceText[i].color = canSell ? m_sellPriceTextColor : greyColor;
						cityHelper.SellImage[i].color = canSell ? m_sellImageColor : greyColor;
						cityHelper.SellAllText[i].color = canSell ? m_sellAllTextColor : greyColor;
						cityHelper.SellAllPriceText[i].color = canSell ? m_sellAllPriceTextColor : greyColor;
						cityHelper.SellAllImage[i].color = canSell ? m_sellAllImageColor : greyColor;
						bool high = false;
						bool low = false;
						// Linear search for this item's price indicators; with no match, both
						// indicators stay off.
						for (int y = 0; y < indicatorIds.Length; y++)
						{
							if (indicatorIds[y] == marketInfo.ItemID)
							{
								high = showHighPrice[y];
								low = showLowPrice[y];
								break;
							}
						}
						cityHelper.HighPrice[i].SetActive(high);
						cityHelper.LowPrice[i].SetActive(low);
						// A row counts only when its ConfigItem was found, so rows with missing
						// config don't keep the panel visible.
						marketItems++;
					}
				}
			}
		}
		// Hides the whole panel when no row was filled, overriding the SetActive(true) above.
		m_sellPanel.gameObject.SetActive(marketItems > 0);
		// Fades the music at most once per random 200–400 s window, and only when no jingle is
		// playing; otherwise the fade is retried on a later refresh.
		if (Time.time > m_nextRadioPlay)
		{
			if (!SingletonMonoPersistent<AudioController>.Instance.AnyChannelPlaying(AudioGroupID.Jingles))
			{
				SingletonMonoPersistent<AudioController>.Instance.FadeGroup(AudioGroupID.Music, 0.9f);
				m_nextRadioPlay = Time.time + UnityEngine.Random.Range(200f, 400f);
			}
		}
		if (UIShowHide.CurrentLayout == "cityPopUp")
		{
			// Pushes the city tutorial once per enabled session and records the layout so
			// OnDisable can pop it.
			if (!m_tutorialPushed)
			{
				m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.city_tutorial");
				m_layout = UIShowHide.CurrentLayout;
			}
		}
		if (UIShowHide.CurrentLayout == "cityPopUp")
		{
			if (m_tutorialPushed)
			{
				// The start trigger fires only when at least one row can sell.
				if (enableSellButtons)
				{
					TutorialEvents.NotifyTutorialTrigger("mt.city.start");
				}
			}
		}
	}

	/// <summary>
	/// Sells one unit of the row's item, with a coin animation sized by one unit's price. The
	/// tutorial completion is reported before the checks, so it fires even when nothing is sold.
	/// </summary>
	public void SellClicked(int row)
	{
		TutorialEvents.NotifyTutorialCompleted("mt.city.sell");
		if (m_marketInfo != null)
		{
			if (m_marketInfo[row] != null)
			{
				SingletonMono<MapMain>.Instance.ClickSound();
				SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource);
				CoinFly(1 * m_marketInfo[row].BuyingPrice, m_sellPanel.SellButton[row].gameObject.transform.position);
				GameSellItemCommand.DoIt(m_marketInfo[row].ItemID, 1);
			}
		}
	}

	/// <summary>
	/// Sells the whole amount recorded at the last refresh. It expects InitCity to have filled
	/// m_marketInfo and m_marketAmount for this row.
	/// </summary>
	public void SellAllClicked(int row)
	{
		TutorialEvents.NotifyTutorialCompleted("mt.city.sell");
		SingletonMono<UIMap>.Instance.ClickSound();
		CoinFly(m_marketAmount[row] * m_marketInfo[row].BuyingPrice, m_sellPanel.SellAllButton[row].transform.position);
		GameSellItemCommand.DoIt(m_marketInfo[row].ItemID, m_marketAmount[row]);
		SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource);
	}

	/// <summary>
	/// Turns a coin value into a coin count, clamp(num / 100, 1, 20), spawned 0.15 s apart.
	/// Example: 450 gives 4 coins at 0.15, 0.30, 0.45 and 0.60 s, and new requests are ignored
	/// until 0.60 s later. 50 gives 0, raised to 1; 5000 gives 50, capped at 20.
	/// </summary>
	public void CoinFly(int num, Vector3 from)
	{
		// Stored even when the request is throttled, so pending spawns move to the latest button.
		m_coinFlyFrom = from;
		if (Time.time > m_nextCoinFly)
		{
			num = Mathf.Clamp(num / 100, 1, 20);
			float duration = 0f;
			for (int i = 0; i < num; ++i)
			{
				duration += 0.15f;
				Invoke("CreateCoinFly", duration);
			}
			m_nextCoinFly = Time.time + duration;
		}
	}

	/// <summary>
	/// Spawns one coin prefab at the stored position and reparents it under the HUD, keeping its
	/// world position. When it has a RectTransform, the coin moves to the wallet text over 0.7 s,
	/// is destroyed on completion, and fades out between 0.3 s and 0.5 s.
	/// </summary>
	private void CreateCoinFly()
	{
		m_flyingGO = Utilities.InstantiateDynamicAsset(UIPaths.MAP_PREFAB_UI + UIPaths.PrefabUIFlyingCoins, m_coinFlyFrom, Quaternion.identity);
		m_flyingGO.transform.SetParent(SingletonMono<UIMap>.Instance.HUD.transform, true);
		RectTransform rectTrans = m_flyingGO.GetComponent<RectTransform>();
		if (rectTrans != null)
		{
			LeanTween.move(m_flyingGO, m_walletCash.transform.position, 0.7f).setEase(LeanTweenType.easeOutCubic).setDestroyOnComplete(true);
			LeanTween.alpha(rectTrans, 0f, 0.2f).setDelay(0.3f);
		}
	}

	/// <summary>
	/// Shows the fight layout. The fight button, player convoy and "vs" appear only when the convoy
	/// is at this node, and the close button appears otherwise. Vehicles, header and rewards are
	/// then built from the node's first enemy POI.
	/// </summary>
	private void InitBattle()
	{
		m_enemiesContainer.gameObject.SetActive(true);
		m_friendliesContainer.gameObject.SetActive(true);
		m_friendliesContainerAmbush.gameObject.SetActive(false);
		m_fightGroup.SetActive(true);
		m_fightRewards.gameObject.SetActive(true);
		m_fightSetup.gameObject.SetActive(true);
		m_fightSeparator.gameObject.SetActive(true);
		m_fightButton.gameObject.SetActive(StateConvoy.Inst.CurrentNode == m_nodeID);
		m_closeButton.gameObject.SetActive(StateConvoy.Inst.CurrentNode != m_nodeID);
		m_playerConvoy.gameObject.SetActive(StateConvoy.Inst.CurrentNode == m_nodeID);
		m_vs.gameObject.SetActive(StateConvoy.Inst.CurrentNode == m_nodeID);
		StatePOI statePOI = StatePointsOfInterest.Inst.FindFirstEnemy(m_nodeID);
		DebugUtils.DevAssert(statePOI != null, "didn't find statepoi 1");
		// With no enemy POI, the vehicles, header and rewards are not rebuilt.
		if (statePOI == null)
		{
			return;
		}
		m_battleDebugText.text = statePOI.BattleID + ":" + statePOI.CombatMapID;
		sm_twBattleText.Text = statePOI.BattleID + ":" + statePOI.CombatMapID;
		m_poiUID = statePOI.UID;
		InitFightVehicles(statePOI);
		if(UIShowHide.CurrentLayout == "battlePopUp")
		{
			// Same one-time tutorial push as the city popup, followed by the fight-start trigger.
			if (!m_tutorialPushed)
			{
				m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.city_tutorial");
				m_layout = UIShowHide.CurrentLayout;
			}
		}
		if(UIShowHide.CurrentLayout == "battlePopUp")
		{
			if (m_tutorialPushed)
			{
				TutorialEvents.NotifyTutorialTrigger("mt.fight.start");
			}
		}
	}

	/// <summary>
	/// Rebuilds the enemy and friendly vehicle rows. Enemies come from the POI's configured enemy
	/// list when it has no convoy, or from the rival convoy's drivers. The header and rewards are
	/// set here, except in the ambush layout, where InitAmbush sets its own header. Textures from
	/// the last build are offered for reuse through the pool.
	/// </summary>
	private void InitFightVehicles(StatePOI statePOI)
	{
		bool hqEnemy = false;
		int enemyCount = 0;
		m_vehicleTexturePool = new List<Texture2D>(m_vehicleTextures);
		Utilities.DestroyAllChildren(m_enemiesContainer.transform);
		Utilities.DestroyAllChildren(m_friendliesContainer.transform);
		Utilities.DestroyAllChildren(m_friendliesContainerAmbush.transform);
		ConfigCombatMap combatMap = null;
		if (statePOI.Convoy == null)
		{
			ConfigNode cfgNode = ConfigMap.Inst.GetNode(m_nodeID);
			// Shelter nodes get no combat-map title, so InitHeader falls back to the node name;
			// the map is still fetched below for the HQ check.
			if (cfgNode != null && cfgNode.NodeType != NodeType.Shelter)
			{
				combatMap = ConfigManager.Instance.ConfigData.GetCombatMap(statePOI.CombatMapID);
			}
			if (UIShowHide.CurrentLayout != "ambushPopUp")
			{
				InitHeader(combatMap != null ? LS.Get(combatMap.Name) : null, false);
				InitRewards(statePOI);
			}
			foreach (ConfigEnemy enemyConfig in statePOI.GetEnemies())
			{
				// Configured enemies pass tripleBunkers false, so each shows once. Rival convoy
				// units pass true, so their non-HQ bunkers show three times.
				if (AddVehicle(null, enemyConfig.GetVehicle().ID, enemyConfig.GetWeapon(), false, m_enemiesContainer.transform, true))
				{
					++enemyCount;
				}
			}
			if (combatMap == null)
			{
				combatMap = ConfigManager.Instance.ConfigData.GetCombatMap(statePOI.CombatMapID);
			}
			if (combatMap != null)
			{
				// In Defence battles against a configured enemy, the player's HQ is shown; it
				// never is against a rival convoy.
				if (statePOI.BattleType == BattleType.Defence)
				{
					hqEnemy = true;
				}
			}
		}
		else 
		{
			combatMap = ConfigManager.Instance.ConfigData.GetCombatMap(statePOI.CombatMapID);
			string oldConvoyName = LS.Get(combatMap.Name);
			if (UIShowHide.CurrentLayout != "ambushPopUp")
			{
				InitHeader(oldConvoyName, true);
				InitRewards(statePOI);
			}
			foreach (StatePOIDriver poiDriver in statePOI.Convoy.Drivers)
			{
				if (poiDriver.POIVehicle != null)
				{
					ConfigWeapon weaponConfig = null;
					string equipedWeapon = poiDriver.POIVehicle.GetEquipedWeapon();
					if (!string.IsNullOrEmpty(equipedWeapon))
					{
						weaponConfig = ConfigData.Inst.GetWeapon(equipedWeapon);
					}
					if (AddVehicle(null, poiDriver.POIVehicle.VehicleID, weaponConfig, true, m_enemiesContainer.transform, true))
					{
						++enemyCount;
					}
				}
			}
		}
		List<StateVehicle> vehicles = StateGarage.Inst.GetActiveVehicles();
		// Split by unit type so moving vehicles are listed before bunkers.
		List<StateVehicle> movingUnits = vehicles.FindAll(unit => ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Vehicle);
		List<StateVehicle> bunkers = vehicles.FindAll(unit => ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Bunker);
		bool showHQ = statePOI.Convoy != null ? false : hqEnemy;
		int ourCount = 0;
		// moving units
		ourCount += AddFriendlyUnits(movingUnits, showHQ);
		// bunkers
		ourCount += AddFriendlyUnits(bunkers, showHQ);
		// Backgrounds come in rows of four, and each unit counts once even when it is drawn three
		// times. Examples: 5 units give (4 / 4 + 1) * 4 = 8; 4 units give 4; 0 units give (-1 / 4
		// + 1) * 4 = 4, because integer division truncates -1 / 4 to 0.
		int backgroundsCount = ((ourCount - 1) / 4 + 1) * 4;
		for (int x = 0; x < m_friendliesBackgrounds.childCount; ++x)
		{
			m_friendliesBackgrounds.GetChild(x).gameObject.SetActive(x < backgroundsCount);
		}
		// The ambush layout uses one background per friendly unit instead of full rows.
		for (int x = 0; x < m_ambushFriendliesBackgrounds.childCount; ++x)
		{
			m_ambushFriendliesBackgrounds.GetChild(x).gameObject.SetActive(x < ourCount);
		}
		backgroundsCount = ((enemyCount - 1) / 4 + 1) * 4;
		for (int x = 0; x < m_enemyBackgrounds.childCount; ++x)
		{
			m_enemyBackgrounds.GetChild(x).gameObject.SetActive(x < backgroundsCount);
		}
	}

	/// <summary>
	/// Adds each active unit to both the standard and the ambush friendly containers and returns
	/// how many were added. Units of class None or Defence are skipped, and the HQ appears only
	/// when showHQ is true. Friendly bunkers are tripled.
	/// </summary>
	private int AddFriendlyUnits(List<StateVehicle> units, bool showHQ)
	{
		int ourCount = 0;
		foreach (StateVehicle stateVehicle in units)
		{
			ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateVehicle.VehicleID);
			DebugUtils.DevAssert(configVehicle != null, "configVehicle null");
			if (configVehicle != null)
			{
				if (configVehicle.Class == VehicleClass.None || configVehicle.Class == VehicleClass.Defence)
				{
					continue;
				}
				ConfigWeapon weaponConfig = null;
				string equipedWeapon = stateVehicle.GetEquipedWeapon();
				if (!string.IsNullOrEmpty(equipedWeapon))
				{
					weaponConfig = ConfigData.Inst.GetWeapon(equipedWeapon);
				}
				if (configVehicle.Class != VehicleClass.Hq || showHQ)
				{
					AddVehicle(stateVehicle, stateVehicle.VehicleID, weaponConfig, true, m_friendliesContainer.transform, false);
					++ourCount;
				}
				if (configVehicle.Class != VehicleClass.Hq || showHQ)
				{
					AddVehicle(stateVehicle, stateVehicle.VehicleID, weaponConfig, true, m_friendliesContainerAmbush.transform, false);
				}
			}
		}
		return ourCount;
	}

	/// <summary>
	/// Shows the icon of the resource that the node's POI produces at its current level. The icon
	/// stays hidden when there is no POI, no production ID or no production config.
	/// </summary>
	private void InitShelterHeaderResource()
	{
		m_shelterHeaderResource.gameObject.SetActive(false);
		StatePOI statePOI = StatePointsOfInterest.Inst.FindByNode(m_nodeID);
		if (statePOI != null)
		{
			if (!string.IsNullOrEmpty(statePOI.ProductionID))
			{
				ConfigProduction productionConfig = ConfigManager.Instance.ConfigData.GetProduction(statePOI.ProductionID, statePOI.Level, true);
				DebugUtils.DevAssert(productionConfig != null, "configProd null");
				if (productionConfig != null)
				{
					ConfigItem itemConfig = ConfigManager.Instance.ConfigData.GetItem(productionConfig.ProducedResource);
					string icon = null;
					if (itemConfig != null)
					{
						icon = itemConfig.InventoryIcon;
					}
					m_shelterHeaderResource.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + icon);
					m_shelterHeaderResource.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Hides all reward slots, then fills them in order from the battle rewards, skipping zero
	/// amounts, and puts fame in the next free slot. Nothing is shown, not even fame, without a
	/// loot box ID. An item whose config is missing still uses up its slot, which stays hidden.
	/// Example: rewards A x5, B x0, C x2 and fame 10 give A, C and fame.
	/// </summary>
	private void InitRewards(StatePOI statePOI)
	{
		int itemIndex = 0;
		for (int i = 0; i < NumRewardResources; ++i)
		{
			m_rewardItem[i].enabled = false;
			m_rewardAmount[i].enabled = false;
		}
		if (statePOI.LootBoxId != null && statePOI.LootBoxId != string.Empty)
		{
			List<CombatResultPopup.RewardItem> rewardItems = CombatResultPopup.GetBattleRewards(statePOI);
			foreach (CombatResultPopup.RewardItem item in rewardItems)
			{
				if (item.amount > 0 && itemIndex < NumRewardResources)
				{
					ConfigItem itemConfig = ConfigData.Inst.GetItem(item.ID);
					if (itemConfig != null)
					{
						m_rewardItem[itemIndex].sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + itemConfig.InventoryIcon);
						m_rewardAmount[itemIndex].text = "x" + item.amount.ToString();
						m_rewardAmount[itemIndex].enabled = m_rewardItem[itemIndex].enabled = true;
					}
					++itemIndex;
				}
			}
			if (statePOI.Fame > 0 && itemIndex < NumRewardResources)
			{
				m_rewardItem[itemIndex].sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + UIPaths.IconFame);
				m_rewardAmount[itemIndex].text = "x" + statePOI.Fame.ToString();
				m_rewardAmount[itemIndex].enabled = m_rewardItem[itemIndex].enabled = true;
			}
		}
	}

	/// <summary>
	/// Adds one preview, or three for non-HQ bunkers when tripleBunkers is set. It returns false
	/// only for the Defence class, which callers then leave out of their counts. Camp units are
	/// drawn without a weapon. Each preview's healthbar starts hidden.
	/// </summary>
	private bool AddVehicle(StateVehicle stateVehicle, string vehicleID, ConfigWeapon configWeapon, bool tripleBunkers, Transform container, bool enemy)
	{
		ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(vehicleID);
		if (configVehicle.Class == VehicleClass.Defence)
		{
			return false;
		}
		if (configVehicle.UnitType == UnitType.Camp)
		{
			configWeapon = null;
		}
		int count = 1;
		if (tripleBunkers)
		{
			if (configVehicle.UnitType == UnitType.Bunker)
			{
				if (configVehicle.Class != VehicleClass.Hq)
				{
					count = 3;
				}
			}
		}
		for (int i = 0; i < count; ++i)
		{
			GameObject go = Utilities.InstantiateUIAsset(UIPaths.MAP_PREFAB_UI + UIPaths.PrefabUIBattleVehicle, container);
			if (go != null)
			{
				UIBattleVehicle uiSingle = go.GetComponent<UIBattleVehicle>();
				RawImage rawImage = uiSingle.VehicleImage;
				if (uiSingle != null)
				{
					if (rawImage != null)
					{
						// Texture size depends on the device: 512 on iPad Pro, 256 when
						// DevicePerfLevel is above 5, otherwise 128. Example: perf level 6 gives
						// 256, perf level 5 gives 128.
						int renderRtSize = GameApplication.Instance.IsiPadPro ? 512 : GameApplication.Instance.DevicePerfLevel > 5 ? 256 : 128;
						Texture2D tex = null;
						foreach (Texture2D tex2d in m_vehicleTexturePool)
						{
							if (tex2d != null)
							{
								if (tex2d.width == renderRtSize && tex2d.height == renderRtSize)
								{
									tex = tex2d;
									// Breaking right after Remove keeps the foreach from
									// continuing over the changed list.
									m_vehicleTexturePool.Remove(tex2d);
									break;
								}
							}
						}
						// When no pooled texture matches, a new one is created and tracked so
						// OnDisable destroys it.
						if (tex == null)
						{
							tex = new Texture2D(renderRtSize, renderRtSize);
							m_vehicleTextures.Add(tex);
						}
						SingletonMono<UIVehicleRender>.Instance.RenderVehicle(vehicleID, configWeapon, tex, 0f, false, true);
						rawImage.texture = tex;
					}
					string icon = configVehicle.GetVehicleClassIconName();
					uiSingle.ClassImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.COMBAT_INDICATOR_ICONS + icon);
					uiSingle.PlayerBG.SetActive(!enemy);
					uiSingle.EnemyBG.SetActive(enemy);
					uiSingle.Healthbar.SetActive(false);
					// Only damaged friendly moving vehicles that aren't the HQ get a blinking
					// healthbar; TrueHealth below 1 counts as damaged.
					if (!enemy && stateVehicle != null && configVehicle.UnitType == UnitType.Vehicle && configVehicle.Class != VehicleClass.Hq)
					{
						if (stateVehicle.TrueHealth < 1)
						{
							m_activeHealthbars.Add(uiSingle.Healthbar);
						}
					}
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Shows the ambush group with the ambush friendly container, sets the ambush header and
	/// rebuilds the vehicles. It then lists three groups of items: the loot box's up to three win
	/// items, the bail cost and the lose cost. It ends with the ambush tutorial.
	/// </summary>
	private void InitAmbush()
	{
		m_ambushGroup.SetActive(true);
		m_fightSetup.SetActive(true);
		m_enemiesContainer.gameObject.SetActive(false);
		m_friendliesContainer.gameObject.SetActive(false);
		m_friendliesContainerAmbush.gameObject.SetActive(true);
		InitHeader(LS.Get("tr.ui.node_popup_ambush_title"));
		StatePOI statePOI = StatePointsOfInterest.Inst.FindFirstEnemy(m_nodeID);
		DebugUtils.DevAssert(statePOI != null, "didn't find statepoi 2");
		DebugUtils.DevAssert(statePOI.POIType == POIType.ambush, "not ambush type");
		if (statePOI == null || statePOI.POIType != POIType.ambush)
		{
			return;
		}
		m_poiUID = statePOI.UID;
		InitFightVehicles(statePOI);
		// remove old ones
		foreach (UIRewardItem item in m_ambushGroup.GetComponentsInChildren(typeof(UIRewardItem)))
		{
			DestroyImmediate(item.gameObject);
		}
		ConfigLootBox lootInfo = ConfigData.Inst.GetLootBox(statePOI.LootBoxId);
		DebugUtils.Assert(lootInfo != null, "lootBox not found");
		// Each of the loot box's three fixed slots is listed only when its amount is positive.
		if (lootInfo.ItemAmount_1 > 0)
		{
			AddAmbushItem(m_ambushWin, lootInfo.ItemID_1, lootInfo.ItemAmount_1);
		}
		if (lootInfo.ItemAmount_2 > 0)
		{
			AddAmbushItem(m_ambushWin, lootInfo.ItemID_2, lootInfo.ItemAmount_2);
		}
		if (lootInfo.ItemAmount_3 > 0)
		{
			AddAmbushItem(m_ambushWin, lootInfo.ItemID_3, lootInfo.ItemAmount_3);
		}
		List<StateItem> bailCost = statePOI.GetBailCost();
		List<StateItem> loseCost = statePOI.GetLoseCost();
		for (int i = 0; i < bailCost.Count; ++i)
		{
			AddAmbushItem(m_ambushBail, bailCost[i].ResourceID, bailCost[i].Amount);
		}
		for (int i = 0; i < loseCost.Count; ++i)
		{
			AddAmbushItem(m_ambushLose, loseCost[i].ResourceID, loseCost[i].Amount);
		}
		if (UIShowHide.CurrentLayout == "ambushPopUp")
		{
			if (!m_tutorialPushed)
			{
				m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.city_tutorial");
				m_layout = UIShowHide.CurrentLayout;
			}
		}
		if (UIShowHide.CurrentLayout == "ambushPopUp")
		{
			if (m_tutorialPushed)
			{
				TutorialEvents.NotifyTutorialTrigger("mt.ambush.start");
			}
		}
	}

	/// <summary>
	/// Instantiates a reward item under the container and shows the resource icon with an "x"
	/// label, for example "x3". Amounts of zero or less add nothing. SetParent with false keeps the
	/// prefab's local layout values.
	/// </summary>
	private void AddAmbushItem(GameObject container, string resourceId, int amount)
	{
		if (amount <= 0)
		{
			return;
		}
		UIRewardItem img = (UIRewardItem)Instantiate(m_prefabRewardItem);
		img.gameObject.GetComponent<RectTransform>().SetParent(container.transform, false);
		img.gameObject.SetActive(true);
		ConfigItem item = ConfigData.Inst.GetItem(resourceId);
		img.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + item.InventoryIcon);
		img.Text.text = "x" + amount;
	}

	/// <summary>
	/// Reports tutorial steps tied to specific node IDs and, for rival battles, the pvp step. It
	/// then stops asset bundle caching, fades all audio, switches to the map and starts the battle
	/// for m_poiUID. When the sm_twCombatWin tweak is set, the two EnteringCombat calls are
	/// skipped.
	/// </summary>
	public void FightClicked()
	{
		if (m_nodeID.Equals("Node106"))
		{
			TutorialEvents.NotifyTutorialCompleted("mt.arrive");
		}
		if (m_nodeID.Equals("Node107"))
		{
			TutorialEvents.NotifyTutorialCompleted("mt.third");
		}
		if (m_nodeID.Equals("Shelter9"))
		{
			TutorialEvents.NotifyTutorialCompleted("mt.unlock_node.Shelter9");
		}
		TutorialEvents.NotifyTutorialCompleted("mt.fight.start");
		StatePOI statePOI = StatePointsOfInterest.Inst.FindFirstEnemy(m_nodeID);
		if (statePOI != null)
		{
			if (statePOI.BattleType == BattleType.Rival)
			{
				TutorialEvents.NotifyTutorialCompleted("mt.pvp.1");
			}
		}
		SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.StopCaching();
		SingletonMonoPersistent<AudioController>.Instance.FadeAllPlaying(0.8f);
		SingletonMono<UIMap>.Instance.ClickSound();
		UIShowHide.AuxChangeLayout("map", true);
		if (!GameApplication.sm_twCombatWin.Value)
		{
			SingletonMono<MapAudio>.Instance.EnteringCombat();
			SingletonMono<UIHasBlockingCommand>.Instance.EnteringCombat();
		}
		GameStartBattleCommand.DoIt(m_poiUID, false);
	}

	/// <summary>
	/// Returns to the map, sends the bail command for this POI and node, then stops the convoy's
	/// movement.
	/// </summary>
	public void BailClicked()
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		UIShowHide.AuxChangeLayout("map", true);
		GameBailBattleCommand.DoIt(m_poiUID, m_nodeID);
		SingletonMono<MapConvoy>.Instance.StopMove();
	}

	public void ShowGargeLayout()
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		// The mode is set before the layout switch, so the garage opens in vehicle selection.
		SingletonMonoUI<UIGarageLayout>.Instance.Mode = UIGarageLayout.GarageMode.SelectVehicle;
		UIShowHide.AuxChangeLayout("garage", true);
	}

	/// <summary>
	/// Opens the missions layout and asks for the cached mission to be flashed on the next frame.
	/// </summary>
	public void GotoMissionClicked()
	{
		DebugUtils.Assert(m_missionUID != null, "mission id can't be null");
		if (m_missionUID == null)
		{
			return;
		}
		SingletonMono<UIMap>.Instance.ClickSound();
		UIShowHide.AuxChangeLayout("missions", true);
		UIMapEvents.NotifyUIFlashNextFrame(m_missionUID);
	}
	/// <summary>
	/// Explicit interface member that hands the component's own GameObject to UIShowHideChildren.
	/// </summary>
	GameObject UIShowHideChildrenLayerIfc.gameObject { get { return gameObject; } }
}
