/*
 * Builds a confirmation popup for the aid mission at the convoy's current node, listing the
 * resources it asks for and the rewards it gives, and completes that mission when confirmed. Each
 * enable clears both lists and rebuilds them from the first daily trade mission whose single task
 * is located at the current node, storing that mission's UID for ConfirmClicked. The Layers set
 * and the explicit gameObject property implement UIShowHideChildrenLayerIfc.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIConfirmAidMissionPopup : MonoBehaviour, UIShowHideChildrenLayerIfc
{
  [SerializeField]
  private GameObject m_needsGroup;
  [SerializeField]
  private GameObject m_rewardGroup;
  [SerializeField]
  private UIResourceItem m_prefabResourceItem;
  [SerializeField]
  private UIRewardItem m_prefabRewardItem;
  /// <summary>
  /// Null until Init finds a matching mission, and reset to null at the start of every Init.
  /// </summary>
  private string m_missionUID;
  private HashSet<string> m_layers = new HashSet<string>();

  public HashSet<string> Layers
  {
    get
    {
      return this.m_layers;
    }
  }

  GameObject UIShowHideChildrenLayerIfc.gameObject
  {
    get
    {
      return this.gameObject;
    }
  }

  protected void Awake()
  {
    DebugUtils.Assert((Object) this.m_needsGroup != (Object) null, "m_needsGroup");
    DebugUtils.Assert((Object) this.m_rewardGroup != (Object) null, "m_rewardGroup");
    DebugUtils.Assert((Object) this.m_prefabResourceItem != (Object) null, "m_prefabResourceItem");
    DebugUtils.Assert((Object) this.m_prefabRewardItem != (Object) null, "m_prefabRewardItem");
  }

  protected void OnEnable()
  {
    if (!SingletonMonoPersistent<GameApplication>.Created)
      return;
    this.Init();
  }

  private void Init()
  {
    this.m_missionUID = (string) null;
    // Children are destroyed from the last index down. DestroyImmediate removes each one at once,
    // so counting up would skip entries as the indices shift.
    for (int index = this.m_needsGroup.transform.childCount; index > 0; --index)
      Object.DestroyImmediate((Object) this.m_needsGroup.transform.GetChild(index - 1).gameObject);
    for (int index = this.m_rewardGroup.transform.childCount; index > 0; --index)
      Object.DestroyImmediate((Object) this.m_rewardGroup.transform.GetChild(index - 1).gameObject);
    // Only the first daily trade mission at the current node is used. The method returns as soon
    // as that mission is filled in, so reaching the assertion below means none matched.
    for (int index1 = 0; index1 < StateData.Inst.Missions.Count; ++index1)
    {
      StateMission mission1 = StateData.Inst.Missions[index1];
      if (mission1.MissionType == MissionType.dailyTrade)
      {
        ConfigMission mission2 = ConfigData.Inst.GetMission(mission1.MissionID);
        DebugUtils.DevAssert(mission2.GetNumTasks() == 1, "not one task for aid mission");
        if (mission2.GetTask(0).Location == StateConvoy.Inst.CurrentNode)
        {
          foreach (ConfigRecipeItem rewardResource in mission2.GetTask(0).GetItems())
          {
            ConfigItem configItem = ConfigData.Inst.GetItem(rewardResource.m_resourceID);
            int amount = StateInventory.Inst.GetAmount(configItem.ID);
            UIResourceItem uiResourceItem = Object.Instantiate<UIResourceItem>(this.m_prefabResourceItem);
            // Each need row shows the amount the player holds next to the amount the task asks
            // for.
            uiResourceItem.Init(configItem, amount, rewardResource.m_amount);
            ((Transform) ((Component) uiResourceItem).gameObject.GetComponent<RectTransform>()).SetParent(this.m_needsGroup.transform, false);
          }
          ConfigLootBox lootBox = ConfigData.Inst.GetLootBox(mission2.Rewards);
          if (lootBox != null)
          {
            // Only loot box slots with a positive amount become reward rows, so zero to three
            // appear.
            if (lootBox.ItemAmount_1 > 0)
              this.RewardAddItem(lootBox.ItemID_1, lootBox.ItemAmount_1);
            if (lootBox.ItemAmount_2 > 0)
              this.RewardAddItem(lootBox.ItemID_2, lootBox.ItemAmount_2);
            if (lootBox.ItemAmount_3 > 0)
              this.RewardAddItem(lootBox.ItemID_3, lootBox.ItemAmount_3);
          }
          this.m_missionUID = mission1.UID;
          return;
        }
      }
    }
    DebugUtils.DevAssert(false, "can't find trade mission for this node UIConfirmAidMissionPopup");
  }

  private void RewardAddItem(string resourceId, int amount)
  {
    UIRewardItem uiRewardItem = Object.Instantiate<UIRewardItem>(this.m_prefabRewardItem);
    ((Transform) ((Component) uiRewardItem).gameObject.GetComponent<RectTransform>()).SetParent(this.m_rewardGroup.transform, false);
    ((Component) uiRewardItem).gameObject.SetActive(true);
    ConfigItem configItem = ConfigData.Inst.GetItem(resourceId);
    uiRewardItem.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon);
    // The amount is shown with an x prefix; for example, 3 becomes "x3".
    uiRewardItem.Text.text = "x" + (object) amount;
  }

  public void ConfirmClicked()
  {
    // Confirming requires that Init found a mission. The command completes that mission's task,
    // and the layout then goes back.
    Debug.Assert(this.m_missionUID != null, "shouldn't be null");
    GameCompleteMissionTaskCommand.DoIt(this.m_missionUID);
    SingletonMono<MapMain>.Instance.ClickSound();
    UIShowHide.AuxChangeLayout("back", true);
  }
}
