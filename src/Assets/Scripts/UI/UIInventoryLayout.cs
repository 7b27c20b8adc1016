/*
 * Drives the resources screen, which has a trading tab and a crafting tab. Awake builds one city
 * row per configured city node. OnEnable, tab clicks and inventory or market events refill the
 * tabs from inventory, market and map state. The trading refill shows owned amounts, per-city
 * buying prices with arrows on the highest and lowest city for each resource, and storm markers,
 * and it pushes the resources tutorial that OnDisable pops. A countdown in Update requests weather
 * and full market info just after the screen opens, and GetPriceIndicatorsForCity applies the same
 * arrow rule to one city without touching the UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIInventoryLayout : MonoBehaviour
{
	/// <summary>
	/// Trade slots index 0..6 into UIPaths.ItemTrade and crafting slots index 0..7 into
	/// ItemCraftingResource, so the serialized arrays need at least this many entries.
	/// </summary>
	private const int					TradeResourceCount = 7;
	private const int					CraftingResourceCount = 8;

	[SerializeField]
	private GameObject					m_trading;

	[SerializeField]
	private GameObject					m_crafting;

	[SerializeField]
	private Text						m_titleText;

	[SerializeField]
	private Image						m_tradingTab;

	[SerializeField]
	private Image						m_tradingHighlight;

	[SerializeField]
	private Image						m_craftingTab;

	[SerializeField]
	private Image						m_craftingHighlight;		
	
	[SerializeField]
	private GameObject					m_tradingItems;

	[SerializeField]
	private Image[]						m_tradingResourceImage;

	[SerializeField]
	private Text[]						m_tradingResourceAmount;

	[SerializeField]
	private GameObject					m_uiInventoryCityPrefab;

	[SerializeField]
	private ScrollRect					m_tradingScrollRect;

	[SerializeField]
	private GameObject[]				m_shelterStormAnim;

	private UICraftingResource[]		m_craftingResources;
	private Color						m_enabledTabColor;
	private Color						m_disabledTabColor;
	private Color						m_tradingResourceAmountColor;
	private Color						m_uiCityCurrencyImageColor;
	private Color						m_uiCityAmountColor;
	private bool						m_uiCityDefaultColors;
	private bool						m_tutorialPushed;
	/// <summary>
	/// Frames left before Update sends the state requests, with -1 meaning idle. OnEnable sets 1,
	/// so Update sees 1, sees 0 on the next frame and sends the requests once, then settles at -1.
	/// </summary>
	private int							m_getStateUpdate = -1;

	private void Awake()
	{
		#region Assert section
		DebugUtils.Assert(m_trading != null, "m_trading");
		DebugUtils.Assert(m_crafting != null, "m_crafting");
		DebugUtils.Assert(m_titleText != null, "m_titleText");
		DebugUtils.Assert(m_tradingTab != null, "m_tradingTab");
		DebugUtils.Assert(m_tradingHighlight != null, "m_tradingHighlight");
		DebugUtils.Assert(m_craftingTab != null, "m_craftingTab");
		DebugUtils.Assert(m_craftingHighlight != null, "m_craftingHighlight");
		DebugUtils.Assert(m_tradingItems != null, "m_tradingItems");
		for (int i = 0; i < TradeResourceCount; ++i)
		{
			DebugUtils.Assert(m_tradingResourceImage[i] != null, "m_tradingResourceImage");
			DebugUtils.Assert(m_tradingResourceAmount[i] != null, "m_tradingResourceAmount");
			DebugUtils.Assert(m_shelterStormAnim[i] != null, "m_shelterStormAnim");
		}
		DebugUtils.Assert(m_uiInventoryCityPrefab != null, "m_uiInventoryCityPrefab");
		DebugUtils.Assert(m_tradingScrollRect != null, "m_tradingScrollRect");
		#endregion
		
		// The crafting cells are found once, inactive ones included, and there must be exactly
		// eight of them.
		m_craftingResources = m_crafting.GetComponentsInChildren<UICraftingResource>(true);
		DebugUtils.Assert(m_craftingResources.Length == CraftingResourceCount, "number of crafting resources");
		
		// Tab colours are read from the scene as authored, which assumes the trading tab starts
		// styled as enabled and the crafting tab as disabled.
		m_enabledTabColor = m_tradingTab.color;
		m_disabledTabColor = m_craftingTab.color;
		// The first amount label's authored colour becomes the colour for resources the player
		// owns.
		m_tradingResourceAmountColor = m_tradingResourceAmount[0].color;
		
		Utilities.DeleteAllChildObjects(m_tradingItems.transform);

		// One row per city node. InitTradingResources pairs child j with the j-th city after
		// sorting, so rows and cities line up only by index.
		for(int i = 0; i < ConfigMap.Inst.CityNodes.Count; ++i)
			Utilities.InstantiateUIPrefab(m_uiInventoryCityPrefab, m_tradingItems.transform, true);
	}

	private void OnEnable()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created) return;
		UIMapEvents.OnUpdateInventory		+= OnUpdateInventory;
		UIMapEvents.OnUpdateMarketInfos		+= OnUpdateMarketInfos;
		// The handlers stay subscribed when another layout is current; only the refresh is
		// skipped.
		if(!UIShowHide.CurrentLayout.Equals("resources"))
			return;

		m_getStateUpdate = 1;
		ActivateTab(true);
		InitTradingResources();
		m_tradingScrollRect.verticalNormalizedPosition = 1f;
	}

	private void OnDisable()
	{
		UIMapEvents.OnUpdateInventory		-= OnUpdateInventory;
		UIMapEvents.OnUpdateMarketInfos		-= OnUpdateMarketInfos;
		// Pops the tutorial only if InitTradingResources managed to push it, which keeps push and
		// pop paired.
		if(m_tutorialPushed)
		{
			TutorialEvents.NotifyTutorialPop("tc.resources_tutorial");
			m_tutorialPushed = false;
		}
	}

	public void OnUpdateInventory()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created) return;
		if(UIShowHide.CurrentLayout == "resources")
		{
			InitTradingResources();
			InitCraftingResources();
		}
	}

	public void OnUpdateMarketInfos()
	{
		OnUpdateInventory();
	}

	private void Update()
	{
		if(SingletonMonoPersistent<GameApplication>.Created)
		{
			if(m_getStateUpdate == 0)
			{
				GameGetWeatherCommand.DoIt();
				GameGetFullMarketInfoCommand.DoIt();
			}
			if(m_getStateUpdate >= 0)
				--m_getStateUpdate;

			// Escape requests the back layout from every layout except the map.
			if(UIShowHide.CurrentLayout != "map" && Input.GetKeyDown(KeyCode.Escape))
			{
				SingletonMono<UIMap>.Instance.ClickSound();
				UIShowHide.AuxChangeLayout("back", true);
			}
		}
	}

	public void TradingClicked()
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		ActivateTab(true);
		InitTradingResources();
	}

	public void CraftingClicked()
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		ActivateTab(false);
		InitCraftingResources();
	}

	private void ActivateTab(bool trading)
	{
		// Exactly one panel and one highlight end up active, and the chosen tab gets the enabled
		// colour.
		m_trading.SetActiveIfNotActive(trading);
		m_crafting.SetActiveIfNotActive(!trading);

		m_tradingTab.color = trading ? m_enabledTabColor : m_disabledTabColor;
		m_craftingTab.color = !trading ? m_enabledTabColor : m_disabledTabColor;

		m_tradingHighlight.gameObject.SetActiveIfNotActive(trading);
		m_craftingHighlight.gameObject.SetActiveIfNotActive(!trading);
	}

	private void InitCraftingResources()
	{
		for(int i = 0; i < CraftingResourceCount; ++i)
		{
			UICraftingResource res = m_craftingResources[i];
			ConfigItem cItem = ConfigData.Inst.GetItem(UIPaths.ItemCraftingResource[i]);
			DebugUtils.DevAssert(cItem != null, "configItem null");
			if(cItem != null)
			{
				// The configured icon and 0 are shown first. The first inventory slot with the
				// same resource ID then replaces the amount, even when that amount is 0.
				res.ResourceImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + cItem.InventoryIcon);
				res.ResourceAmount.text = "0";

				foreach(StateInventorySlot invSlot in StateInventory.Inst.Slots)
				{
					if(invSlot.ResourceID == UIPaths.ItemCraftingResource[i])
					{
						res.ResourceAmount.text = invSlot.Amount.ToString();
						ConfigItem item = ConfigData.Inst.GetItem(invSlot.ResourceID);	
						if (item != null)
							res.ResourceImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + item.InventoryIcon);
						break;
					}			
				}
			}
		}
	}

	private void InitTradingResources()
	{
		bool[] haveThisResource = new bool[TradeResourceCount];
		// Grey used for the prices and amounts of resources the player does not hold.
		Color unavailableColor = new Color(0.6f, 0.6f, 0.6f);

		for(int i = 0; i < TradeResourceCount; ++i)
		{
			haveThisResource[i] = false;
			ConfigItem cItem = ConfigData.Inst.GetItem(UIPaths.ItemTrade[i]);
			DebugUtils.DevAssert(cItem != null, "configItem null");
			if(cItem != null)
			{
				m_tradingResourceImage[i].sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + cItem.InventoryIcon);
				m_tradingResourceAmount[i].text = "0";
				m_tradingResourceAmount[i].color = unavailableColor;

				foreach(StateInventorySlot invSlot in StateInventory.Inst.Slots)
				{
					// Only a slot with a positive amount counts as owned; a slot holding 0 leaves
					// the text at 0 and the colour grey.
					if(invSlot.ResourceID == UIPaths.ItemTrade[i] && invSlot.Amount > 0)
					{
						m_tradingResourceAmount[i].text = invSlot.Amount.ToString();
						m_tradingResourceAmount[i].color = m_tradingResourceAmountColor;
						haveThisResource[i] = true;
						break;
					}
				}
			}
		}

		UIInventoryCity[] maxPriceCities = new UIInventoryCity[TradeResourceCount];
		UIInventoryCity[] minPriceCities = new UIInventoryCity[TradeResourceCount];
		float[] maxPriceValue = new float[TradeResourceCount];
		float[] minPriceValue = new float[TradeResourceCount];

		for(int i = 0; i < TradeResourceCount; ++i)
		{
			// These start values make the first city with market info set both the max and the min
			// for a resource.
			maxPriceCities[i] = minPriceCities[i] = null;
			maxPriceValue[i] = float.MinValue;
			minPriceValue[i] = float.MaxValue;
		}

		List <string> cityNodes = new List<string>(ConfigMap.Inst.CityNodes);
		// Orders cities by their zone's minimum level, lowest first, so the rows list cities in
		// unlock order. Cities whose zones share a level compare equal.
		cityNodes.Sort(delegate (string a, string b)
		{
			ConfigNode cnA = ConfigMap.Inst.FindNode(a);
			ConfigNode cnB = ConfigMap.Inst.FindNode(b);
			ConfigZone cZoneA = ConfigManager.Instance.ConfigData.GetZone(cnA.Zone);
			ConfigZone cZoneB = ConfigManager.Instance.ConfigData.GetZone(cnB.Zone);
			if(cZoneA.MinimumLevel < cZoneB.MinimumLevel) return -1;
			if(cZoneA.MinimumLevel > cZoneB.MinimumLevel) return 1;
			return 0;
		});

		// Row j always shows the j-th sorted city; an inactive row is skipped but still uses up
		// its city.
		for(int j = 0; j < cityNodes.Count && m_tradingItems.transform.childCount > j; ++j)
		{
			string city = cityNodes[j];

			Transform trans = m_tradingItems.transform.GetChild(j);
			if(trans == null || !trans.gameObject.activeSelf)
				continue;

			GameObject go = trans.gameObject;

			UIInventoryCity uiCity = go.GetComponent<UIInventoryCity>();
			ConfigNode cNode = ConfigMap.Inst.FindNode(city);

			// The default price colours are captured once, from the first active row and before
			// any row is greyed, and are reused for owned resources afterwards.
			if(!m_uiCityDefaultColors)
			{
				m_uiCityCurrencyImageColor	= uiCity.CurrencyImage[0].color;
				m_uiCityAmountColor			= uiCity.Amount[0].color;
				m_uiCityDefaultColors		= true;
			}

			uiCity.CityButtonName.text		= LS.Get("tr.node." + cNode.ID);
			
			ConfigZone zone = ConfigManager.Instance.ConfigData.GetZone(cNode.Zone);
			// Cities in zones above the player's level are shown disabled, together with the level
			// they need.
			uiCity.EnableCity(StateData.Inst.Level >= zone.MinimumLevel, zone.MinimumLevel);
						
			StateMarketNode cStateMarketNode = StateMarket.Inst.FindNode(cNode.ID);
			if(cStateMarketNode != null)
			{
				for(int i = 0; i < TradeResourceCount; ++i)
				{
					uiCity.SetID(this, cNode.ID);
					// Each cell's colours, arrows and text are reset before the price is applied,
					// so arrows from an earlier refresh do not stay on this city.
					uiCity.CurrencyImage[i].color = haveThisResource[i] ? m_uiCityCurrencyImageColor : unavailableColor;
					uiCity.Amount[i].color = haveThisResource[i] ? m_uiCityAmountColor : unavailableColor;
					uiCity.ArrowPriceHigh[i].SetActiveIfNotActive(false); ;
					uiCity.ArrowPriceLow[i].SetActiveIfNotActive(false); ;
					uiCity.Amount[i].text = string.Empty;							
						
					if(cStateMarketNode != null)
					{						
						StateMarketInfo marketInfo = cStateMarketNode.GetMarketInfo(UIPaths.ItemTrade[i]);
						if(marketInfo != null)
						{
							uiCity.Amount[i].text			= marketInfo.BuyingPrice.ToString();
							uiCity.HighPriceAnim[i].SetActiveIfNotActive(marketInfo.WeatherPriceFactor > 1.01f);
							// Strict comparisons keep the earliest city in sorted order on ties.
							// For example, prices 10, 12, 10 make the second city the max and the
							// first city the min.
							if(marketInfo.BuyingPrice > maxPriceValue[i])
							{
								maxPriceValue[i] = marketInfo.BuyingPrice;
								maxPriceCities[i] = uiCity;
							}
							
							if(marketInfo.BuyingPrice < minPriceValue[i])
							{
								minPriceValue[i] = marketInfo.BuyingPrice;
								minPriceCities[i] = uiCity;
							}
						}
					}						
				}

				MapNode mapNode = SingletonMono<MapNodeManager>.Instance.FindNode(cNode.ID);
				if(mapNode != null)
					uiCity.StormAnim.SetActiveIfNotActive(mapNode.IsUnderStorm);
			}
		}

		for(int i = 0; i < TradeResourceCount; ++i)
		{
			// When one city holds both the max and the min, for example the only city with a price
			// or the first of several equal prices, no arrow is shown.
			if(maxPriceCities[i] != minPriceCities[i])
			{
				if(maxPriceCities[i] != null)
					maxPriceCities[i].ArrowPriceHigh[i].SetActiveIfNotActive(true);
				
				if(minPriceCities[i] != null)
					minPriceCities[i].ArrowPriceLow[i].SetActiveIfNotActive(true);
			}

			bool isUnderStorm = false;
			// The shelter storm marker follows the storm state of the map node that hosts any
			// production of this resource; if no map node is found, there is no storm.
			ConfigProduction cProduction = ConfigData.Inst.GetAnyProductionForResource(UIPaths.ItemTrade[i]);
			ConfigNodeSlot cNodeSlot = ConfigData.Inst.GetNodeSlotForProduction(cProduction.ID);
			MapNode mapNode = SingletonMono<MapNodeManager>.Instance.FindNode(cNodeSlot.ID);
			if(mapNode != null)
				isUnderStorm = mapNode.IsUnderStorm;

			m_shelterStormAnim[i].SetActiveIfNotActive(isUnderStorm);
		}

		// The push is retried on every refresh until it succeeds. After that, the start trigger
		// fires on each refresh while the resources layout is current.
		if(!m_tutorialPushed)
			m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.resources_tutorial");
		if(UIShowHide.CurrentLayout == "resources" && m_tutorialPushed)
			TutorialEvents.NotifyTutorialTrigger("mt.resources.start");
	}

	public void CityClicked(string id)
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		// Recentres the camera on the city's map node at the current zoom, then switches to the
		// map layout; an unknown ID only switches the layout.
		MapNode mapNode = SingletonMono<MapNodeManager>.Instance.FindNode(id);
		if(mapNode != null)
			SingletonMono<CameraManager>.Instance.PointCameraAt(mapNode.transform.position, SingletonMono<CameraManager>.Instance.Zoom);

		UIShowHide.AuxChangeLayout("map", true);		
	}

	/// <summary>
	/// Static version of the arrow rule in InitTradingResources. It scans cities in ConfigMap
	/// order, not sorted order, and reports for each of the seven trade resources whether cityID
	/// holds the strictly highest or lowest buying price. Ties go to the earliest city in that
	/// order.
	/// </summary>
	public static void GetPriceIndicatorsForCity(string cityID, out string[] resourceID, out bool[] highPrices, out bool[] lowPrices)
	{
		string[] maxPriceCities = new string[TradeResourceCount];
		string[] minPriceCities = new string[TradeResourceCount];
		float[] maxPriceValue = new float[TradeResourceCount];
		float[] minPriceValue = new float[TradeResourceCount];

		for(int i = 0; i < TradeResourceCount; ++i)
		{
			maxPriceCities[i] = minPriceCities[i] = null;
			maxPriceValue[i] = float.MinValue;
			minPriceValue[i] = float.MaxValue;
		}

		foreach(string cN in ConfigMap.Inst.CityNodes)
		{
			StateMarketNode cStateMarketNode = StateMarket.Inst.FindNode(cN);
			if(cStateMarketNode != null)
			{
				for(int i = 0; i < TradeResourceCount; ++i)
				{
					if(cStateMarketNode != null)
					{						
						StateMarketInfo marketInfo = cStateMarketNode.GetMarketInfo(UIPaths.ItemTrade[i]);
						if(marketInfo != null)
						{
							if(marketInfo.BuyingPrice > maxPriceValue[i])
							{
								maxPriceValue[i] = marketInfo.BuyingPrice;
								maxPriceCities[i] = cN;
							}
							
							if(marketInfo.BuyingPrice < minPriceValue[i])
							{
								minPriceValue[i] = marketInfo.BuyingPrice;
								minPriceCities[i] = cN;
							}
						}
					}						
				}
			}
		}

		highPrices = new bool[TradeResourceCount];
		lowPrices = new bool[TradeResourceCount];
		resourceID = new string[TradeResourceCount];
		for(int i = 0; i < TradeResourceCount; ++i)
		{
			highPrices[i] = lowPrices[i] = false;
			resourceID[i] = UIPaths.ItemTrade[i];

			// The out arrays always have seven entries. Both flags stay false when the same city
			// is both highest and lowest, and the IDs are compared as strings by value.
			if(maxPriceCities[i] != minPriceCities[i])
			{
				if(maxPriceCities[i] == cityID)
					highPrices[i] = true;
				
				if(minPriceCities[i] == cityID)
					lowPrices[i] = true;
			}
		}
	}
}
