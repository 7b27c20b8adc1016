/*
 * Shows a popup for each newly collected item, working through a pending list kept on the map
 * singleton. AddCollectableItem resolves an incoming id to the item's current or next config,
 * records whether it is a build or an upgrade, and appends it to that list. GetNextItem takes the
 * next entry out, choosing zones first, then vehicles, then list order, and moves it into
 * m_collectedItems. Init renders whatever GetNextItem returns, running when the popup is enabled
 * in the collect layout and again on each asset bundle load. CloseClicked completes any recipe
 * noted by AddCollectableItem and leaves the layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICollectPopup : SingletonMonoUI<UICollectPopup>
{
  [SerializeField]
  private Text m_headerItemText;
  [SerializeField]
  private Text m_headerAbilityText;
  [SerializeField]
  private Text m_headerZoneText;
  [SerializeField]
  private GameObject m_zoneGroup;
  [SerializeField]
  private Image m_zoneImage;
  [SerializeField]
  private GameObject m_abilityGroup;
  [SerializeField]
  private Image m_abilityImage;
  [SerializeField]
  private GameObject m_itemGroup;
  [SerializeField]
  private UIItemRender m_uiItemRender;
  [SerializeField]
  private Text m_itemText;
  [SerializeField]
  private Text m_levelText;
  /// <summary>
  /// Recipe id and unique id from the most recent GetItemState call in AddCollectableItem. Each add
  /// overwrites them, and CloseClicked consumes and clears them.
  /// </summary>
  private string m_recipeID;
  private string m_recipeUID;
  /// <summary>
  /// Items already taken from the pending list. AddCollectableItem checks it, so an id and type
  /// shown once is not queued again for the life of this component.
  /// </summary>
  private List<UICollectPopup.CollectableItem> m_collectedItems = new List<UICollectPopup.CollectableItem>();

  protected void Awake()
  {
    base.Awake();
    DebugUtils.Assert((UnityEngine.Object) this.m_headerItemText != (UnityEngine.Object) null, "m_headerItemText");
    DebugUtils.Assert((UnityEngine.Object) this.m_headerAbilityText != (UnityEngine.Object) null, "m_headerAbilityText");
    DebugUtils.Assert((UnityEngine.Object) this.m_headerZoneText != (UnityEngine.Object) null, "m_headerZoneText");
    DebugUtils.Assert((UnityEngine.Object) this.m_zoneGroup != (UnityEngine.Object) null, "m_zoneGroup");
    DebugUtils.Assert((UnityEngine.Object) this.m_zoneImage != (UnityEngine.Object) null, "m_zoneImage");
    DebugUtils.Assert((UnityEngine.Object) this.m_abilityGroup != (UnityEngine.Object) null, "m_abilityGroup");
    DebugUtils.Assert((UnityEngine.Object) this.m_abilityImage != (UnityEngine.Object) null, "m_abilityImage");
    DebugUtils.Assert((UnityEngine.Object) this.m_itemGroup != (UnityEngine.Object) null, "m_itemGroup");
    DebugUtils.Assert((UnityEngine.Object) this.m_uiItemRender != (UnityEngine.Object) null, "m_uiItemRender");
    DebugUtils.Assert((UnityEngine.Object) this.m_itemText != (UnityEngine.Object) null, "m_itemText");
    DebugUtils.Assert((UnityEngine.Object) this.m_levelText != (UnityEngine.Object) null, "m_levelText");
  }

  protected void OnEnable()
  {
    // Init only runs when the collect layout is current; otherwise the popup neither takes an item
    // nor subscribes to bundle loads.
    if (!SingletonMonoPersistent<GameApplication>.Created || !UIShowHide.CurrentLayout.Equals("collectPopUp"))
      return;
    this.Init();
    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.BuildReady, 1f);
    // Each bundle load calls Init again, and Init takes a fresh item from the pending list, so
    // every load moves the popup on to the next item.
    UIMapEvents.OnAssetBundleLoaded += new UIMapEvents.AssetBundleLoadedDelegate(this.OnAssetBundleLoaded);
  }

  protected void OnDisable()
  {
    // Removing a handler that OnEnable never added leaves the event unchanged, so this runs
    // without repeating the layout check.
    if (!SingletonMonoPersistent<GameApplication>.Created)
      return;
    UIMapEvents.OnAssetBundleLoaded -= new UIMapEvents.AssetBundleLoadedDelegate(this.OnAssetBundleLoaded);
  }

  private void OnAssetBundleLoaded()
  {
    this.Init();
  }

  private void Init()
  {
    // Filled only in the zone branch and reused below for the zone's title text.
    ConfigItem configItem = (ConfigItem) null;
    UICollectPopup.CollectableItem nextItem = this.GetNextItem();
    // With nothing pending, the groups and texts keep whatever the previous item set.
    if (nextItem == null)
      return;
    // All three groups are hidden first so only the one matching the item's type ends up visible.
    this.m_abilityGroup.SetActive(false);
    this.m_itemGroup.SetActive(false);
    this.m_zoneGroup.SetActive(false);
    if (nextItem.itemType == UICollectPopup.CollectableItemType.Zone)
    {
      this.m_zoneGroup.SetActive(true);
      configItem = ConfigData.Inst.GetItem(nextItem.itemID);
      if (configItem != null)
        this.m_zoneImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_HEADERS + configItem.InventoryIcon);
    }
    if (nextItem.itemType == UICollectPopup.CollectableItemType.Vehicle && nextItem.itemID != null)
    {
      // A vehicle is drawn with the weapon from its base weapon slot 0.
      ConfigVehicle vehicle = ConfigData.Inst.GetVehicle(nextItem.itemID);
      ConfigWeapon weapon = ConfigData.Inst.GetWeapon(vehicle.GetBaseWeapon(0).ID);
      this.m_itemGroup.SetActive(true);
      this.m_uiItemRender.Init(nextItem.itemID, weapon);
      this.m_uiItemRender.ManualUpdate();
    }
    if (nextItem.itemType == UICollectPopup.CollectableItemType.Weapon && nextItem.itemID != null)
    {
      ConfigWeapon weapon = ConfigData.Inst.GetWeapon(nextItem.itemID);
      if (weapon != null)
      {
        this.m_itemGroup.SetActive(true);
        this.m_uiItemRender.Init((string) null, weapon);
        this.m_uiItemRender.ManualUpdate();
      }
    }
    if (nextItem.itemType == UICollectPopup.CollectableItemType.Ability && nextItem.itemID != null)
    {
      ConfigItem configItem1 = ConfigData.Inst.GetItem(nextItem.itemID);
      if (configItem1 != null)
      {
        this.m_abilityGroup.SetActive(true);
        this.m_abilityImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem1.InventoryIconSmall);
      }
    }
    // Zones use a fixed title. Every other type writes one title into both the item and ability
    // headers, choosing the build title when build is set and the upgrade title otherwise.
    if (nextItem.itemType == UICollectPopup.CollectableItemType.Zone)
      this.m_headerZoneText.text = LS.Get("tr.ui.collect_popup_zone_title");
    else
      this.m_headerItemText.text = this.m_headerAbilityText.text = LS.Get(!nextItem.build ? "tr.ui.collect_popup_upgrade_title" : "tr.ui.collect_popup_build_title");
    if (nextItem.itemType == UICollectPopup.CollectableItemType.Zone)
    {
      if (configItem != null)
        this.m_itemText.text = LS.Get(configItem.Text);
      this.m_levelText.text = string.Empty;
    }
    else
    {
      // itemText, configItem and level come from the recipe output looked up in
      // AddCollectableItem, not from itemID.
      this.m_itemText.text = nextItem.itemText;
      // Level 1 of a vehicle marks a newly built one. For any unit type other than camp or bunker,
      // the driver panel gets a talk line and both the driver and camp buttons show a
      // notification.
      if (nextItem.configItem.Type == ItemType.Vehicle && nextItem.level == 1)
      {
        ConfigVehicle vehicle = ConfigData.Inst.GetVehicle(nextItem.configItem.ID);
        if (vehicle.UnitType != UnitType.Camp && vehicle.UnitType != UnitType.Bunker)
        {
          // Random.Range with integer bounds excludes the upper one, so the key suffix runs from 0
          // to 4.
          int localizationID = UnityEngine.Random.Range(0, 5);
          SingletonMono<UIDriverButtons>.Instance.AddDriverTalk(LS.Format("tr.driver_talk.new_vehicle" + (object) localizationID, (object) LS.Get(nextItem.configItem.Text)));
          SingletonMono<UIDriverButtons>.Instance.ShowNotification();
          SingletonMonoUI<UICampButtons>.Instance.ShowNotification();
        }
      }
      this.m_levelText.text = LS.Format("tr.ui.collect_popup_level_0", (object) nextItem.level);
    }
  }

  public void CloseClicked()
  {
    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource, 0.7f);
    // Both ids must be present. The recipe command runs once, and the fields are cleared
    // afterwards so a second close does not repeat it; listeners are then told the inventory
    // changed.
    if (!string.IsNullOrEmpty(this.m_recipeID) && !string.IsNullOrEmpty(this.m_recipeUID))
    {
      GameCollectRecipeCommand.DoIt(this.m_recipeID, 0);
      this.m_recipeID = (string) null;
      this.m_recipeUID = (string) null;
      UIMapEvents.NotifyUpdateInventory();
    }
    // When returning to a garage weapon or ability layout with no vehicle selected, the popup goes
    // to the map instead; every other case goes back.
    if (UIShowHide.BackLayout == "garageWeapon" || UIShowHide.BackLayout == "garageAbility")
    {
      if (UIGarageVehiclePanel.SelectedVehicleID == null)
      {
        Debug.LogWarning((object) "WTF: SelectedVehicleID == null");
        UIShowHide.AuxChangeLayout("map", true);
      }
      else
        UIShowHide.AuxChangeLayout("back", true);
    }
    else
      UIShowHide.AuxChangeLayout("back", true);
  }

  /// <summary>
  /// Queues an item unless the same original id and type is already pending or already shown, and
  /// ignores a null or empty id. With collect false the item is still queued, but the recipe ids
  /// are cleared so CloseClicked will not complete a recipe for it.
  /// </summary>
  public void AddCollectableItem(string id, UICollectPopup.CollectableItemType type, bool collect = true)
  {
    if (string.IsNullOrEmpty(id))
      return;
    UICollectPopup.CollectableItem collectableItem;
    if (SingletonMono<UIMap>.Instance.Collectables.FindIndex((Predicate<UICollectPopup.CollectableItem>) (i =>
    {
      if (i.originalID.Equals(id))
        return i.itemType == type;
      return false;
    })) != -1 || this.m_collectedItems.FindIndex((Predicate<UICollectPopup.CollectableItem>) (i =>
    {
      if (i.originalID.Equals(id))
        return i.itemType == type;
      return false;
    })) != -1)
      return;
    collectableItem = new UICollectPopup.CollectableItem(id, type);
    SingletonMono<UIMap>.Instance.Collectables.Add(collectableItem);
    string newID;
    string currentID = string.Empty;
    // Vehicle, weapon and ability ids are swapped for the resolved config. The current one is used
    // when the player already has it; otherwise the new one is used and the item is marked as a
    // build. Only vehicles report a completed step to the map tutorial.
    if (collectableItem.itemType == UICollectPopup.CollectableItemType.Vehicle)
    {
      ConfigItem.GetItemState(collectableItem.itemID, out currentID, out newID, out this.m_recipeID, out this.m_recipeUID);
      if (currentID == null)
      {
        collectableItem.itemID = newID;
        collectableItem.build = true;
        SingletonMono<MapTutorial>.Instance.CompleteCollectVehicle();
      }
      else
        collectableItem.itemID = currentID;
      DebugUtils.DevAssert(collectableItem.itemID != null, "can't find current or new config for: " + collectableItem.itemID);
    }
    if (collectableItem.itemType == UICollectPopup.CollectableItemType.Weapon)
    {
      ConfigItem.GetItemState(collectableItem.itemID, out currentID, out newID, out this.m_recipeID, out this.m_recipeUID);
      if (currentID == null)
      {
        collectableItem.itemID = newID;
        collectableItem.build = true;
      }
      else
        collectableItem.itemID = currentID;
      DebugUtils.DevAssert(collectableItem.itemID != null, "can't find current or new config for: " + collectableItem.itemID);
    }
    if (collectableItem.itemType == UICollectPopup.CollectableItemType.Ability)
    {
      ConfigItem.GetItemState(collectableItem.itemID, out currentID, out newID, out this.m_recipeID, out this.m_recipeUID);
      if (currentID == null)
      {
        collectableItem.itemID = newID;
        collectableItem.build = true;
      }
      else
        collectableItem.itemID = currentID;
      DebugUtils.DevAssert(collectableItem.itemID != null, "can't find current or new config for: " + collectableItem.itemID);
    }
    // Zones get no text, config or level here. For other types these come from the first output of
    // the noted recipe, and level is parsed from that output item's id.
    if (collectableItem.itemType != UICollectPopup.CollectableItemType.Zone && !string.IsNullOrEmpty(collectableItem.itemID) && this.m_recipeID != null)
    {
      ConfigRecipe recipe = ConfigData.Inst.GetRecipe(this.m_recipeID);
      if (recipe != null)
      {
        ConfigRecipeItem output = recipe.GetOutputs()[0];
        if (output != null)
        {
          ConfigItem item = ConfigData.Inst.GetItem(output.m_resourceID);
          if (item != null)
          {
            collectableItem.itemText = LS.Format(item.Text, (object) string.Empty);
            collectableItem.configItem = item;
            collectableItem.level = ConfigItem.ParseLevel(item.ID);
          }
        }
      }
    }
    if (collect)
      return;
    this.m_recipeID = this.m_recipeUID = (string) null;
  }

  private UICollectPopup.CollectableItem GetNextItem()
  {
    // Zones are taken before anything else, then vehicles, then the first remaining item of any
    // type. Whichever is chosen moves from the pending list to m_collectedItems.
    UICollectPopup.CollectableItem collectableItem = SingletonMono<UIMap>.Instance.Collectables.Find((Predicate<UICollectPopup.CollectableItem>) (i => i.itemType == UICollectPopup.CollectableItemType.Zone));
    if (collectableItem != null)
    {
      SingletonMono<UIMap>.Instance.Collectables.Remove(collectableItem);
      this.m_collectedItems.Add(collectableItem);
      return collectableItem;
    }
    UICollectPopup.CollectableItem next = SingletonMono<UIMap>.Instance.Collectables.Find((Predicate<UICollectPopup.CollectableItem>) (i => i.itemType == UICollectPopup.CollectableItemType.Vehicle));
    if (next != null)
    {
      SingletonMono<UIMap>.Instance.Collectables.Remove(next);
      this.m_collectedItems.Add(next);
      return next;
    }
    // An empty pending list yields null, which Init treats as nothing to show.
    if (SingletonMono<UIMap>.Instance.Collectables.Count <= 0)
      return (UICollectPopup.CollectableItem) null;
    UICollectPopup.CollectableItem collectableItem1 = SingletonMono<UIMap>.Instance.Collectables[0];
    SingletonMono<UIMap>.Instance.Collectables.RemoveFirst<UICollectPopup.CollectableItem>();
    this.m_collectedItems.Add(collectableItem1);
    return collectableItem1;
  }

  private void Update()
  {
    // Escape closes the popup whenever the current layout is not the map; Update only runs while
    // this component is enabled.
    if (!SingletonMonoPersistent<GameApplication>.Created || !(UIShowHide.CurrentLayout != "map") || !Input.GetKeyDown(KeyCode.Escape))
      return;
    this.CloseClicked();
  }

  public enum CollectableItemType
  {
    Zone,
    Vehicle,
    Weapon,
    Ability,
  }

  public class CollectableItem
  {
    /// <summary>
    /// originalID keeps the id passed to AddCollectableItem for duplicate checks, while itemID may
    /// be replaced by the resolved current or new config id.
    /// </summary>
    public string originalID;
    public string itemID;
    public UICollectPopup.CollectableItemType itemType;
    public bool build;
    public string itemText;
    public int level;
    public ConfigItem configItem;

    public CollectableItem(string id, UICollectPopup.CollectableItemType type)
    {
      this.originalID = id;
      this.itemID = id;
      this.itemType = type;
      this.build = false;
      this.itemText = (string) null;
      this.level = 0;
      this.configItem = (ConfigItem) null;
    }
  }
}
