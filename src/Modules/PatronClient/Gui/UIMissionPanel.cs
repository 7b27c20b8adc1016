/*
 * Shows one mission as a card: title, description, header icons, one row per task marked done,
 * current or pending, the resources a daily trade needs and the lootbox rewards. Init rebuilds
 * every row from StateData and ConfigData and refills a layer set (daily or story, lock,
 * findOnMap), then passes the panel to UIShowHideChildren.ShowHideChildren. When Init is asked to
 * animate a completed task, Update runs a timed sequence that pulses the current and next task
 * rows and swaps their states after AnimTimeHighlight. From AnimTimeStop onward, Update requests
 * the back layout. While enabled, the panel pulses when a flash event carries its mission UID.
 * FindOnMapClicked moves the map camera to the current task's location node.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMissionPanel : MonoBehaviour, UIShowHideChildrenLayerIfc
{
    [SerializeField]
    private UIResourceItem m_prefabResourceItem;
    [SerializeField]
    private UITaskPanel m_prefabTaskPanel;
    [SerializeField]
    private UIRewardItem m_prefabRewardItem;
    [SerializeField]
    private GameObject m_resources;
    [SerializeField]
    private GameObject m_rewards;
    [SerializeField]
    private GameObject m_tasks;
    [SerializeField]
    private Image m_titleImageBackground;
    [SerializeField]
    private Image m_titleImageForeground;
    [SerializeField]
    private Image m_imageMission;
    [SerializeField]
    private Text m_title;
    [SerializeField]
    private Text m_description;

    /// <summary>
    /// UID of the mission being shown. OnUIFlash compares it with the flashed UID, and
    /// FindOnMapClicked uses it to look the mission up again; it is null after Init was given a
    /// null UID.
    /// </summary>
    private string m_missionUID;
    /// <summary>
    /// Set only by Init; while false, Update returns at once and no task animation runs.
    /// </summary>
    private bool m_animateTaskCompleted;

    /// <summary>
    /// Timings in seconds, measured by m_animTime from the first animated Update after Init; the
    /// rows swap state at 1 s and the back layout is requested from 2 s.
    /// </summary>
    private const float AnimTimeHighlight = 1.0f;
    private const float AnimTimeStop = 2.0f;
    /// <summary>
    /// Reset to zero by Init; the value zero is how Update recognises its first animated frame and
    /// starts the tweens.
    /// </summary>
    private float m_animTime = 0.0f;
    /// <summary>
    /// Child index in m_tasks of the row treated as current, taken in Init from the mission's
    /// CurrentTask, or from the memento's TaskCompletedIndex when animating.
    /// </summary>
    private int m_currentTask;

    /// <summary>
    /// m_description is not asserted because Init treats it as optional and checks it for null.
    /// </summary>
    protected void Awake()
    {
        DebugUtils.Assert(m_prefabResourceItem != null, "m_prefabResourceItem");
        DebugUtils.Assert(m_prefabTaskPanel != null, "m_prefabTaskPanel");
        DebugUtils.Assert(m_prefabRewardItem != null, "m_prefabReward");
        DebugUtils.Assert(m_resources != null, "m_resources");
        DebugUtils.Assert(m_rewards != null, "m_rewards");
        DebugUtils.Assert(m_tasks != null, "m_tasks");
        DebugUtils.Assert(m_title != null, "m_missionText");
        DebugUtils.Assert(m_titleImageBackground != null, "m_titleImageBackground");
        DebugUtils.Assert(m_titleImageForeground != null, "m_titleImageForeground");
        DebugUtils.Assert(m_imageMission != null, "m_imageMission");
    }

    /// <summary>
    /// Layer names that Init puts into m_layers, one for each of lock, find on map, daily and
    /// story.
    /// </summary>
    static readonly string Lock = "lock";
    static readonly string FindOnMap = "findOnMap";
    static readonly string Daily = "daily";
    static readonly string Story = "story";

    // UIShowHideChildrenLayerIfc
    //
    private HashSet<string> m_layers = new HashSet<string>();
    /// <summary>
    /// Returns the live set, which each Init clears and refills rather than replacing.
    /// </summary>
    public HashSet<string> Layers { get { return m_layers; } }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means only enabled panels react to flash
    /// events.
    /// </summary>
    protected void OnEnable()
    {
        UIMapEvents.OnUIFlash += OnUIFlash;
    }

    protected void OnDisable()
    {
        UIMapEvents.OnUIFlash -= OnUIFlash;
    }

    public void Update()
    {
        if(!m_animateTaskCompleted) {
            return;
        }
        DebugUtils.Assert(m_currentTask < m_tasks.gameObject.transform.childCount, "task child count is wrong");
        var currentTask = m_tasks.gameObject.transform.GetChild(m_currentTask).GetComponent<UITaskPanel>();
        // nextTask is null when the current row is the last child, so only the current row
        // animates.
        var nextTask = ((m_currentTask + 1) < m_tasks.gameObject.transform.childCount) ?
                       m_tasks.gameObject.transform.GetChild(m_currentTask + 1).GetComponent<UITaskPanel>() : null;
        // Runs once, before m_animTime is first advanced: the current row pulses to 1.2x after 0.2
        // s, and the next row pulses after AnimTimeHighlight, so it is timed with its state
        // change.
        if(m_animTime == 0)
        {
            LeanTween.scale(currentTask.GetComponent<RectTransform>(), Vector3.one * 1.2f, 0.4f)
                .setLoopPingPong(1)
                .setEase(LeanTweenType.easeInOutSine)
                .setDelay(0.2f);
            if(nextTask != null)
            {
                LeanTween.scale(nextTask.GetComponent<RectTransform>(), Vector3.one * 1.2f, 0.4f)
                    .setLoopPingPong(1)
                    .setEase(LeanTweenType.easeInOutSine)
                    .setDelay(AnimTimeHighlight);
            }
        }
        // Captures whether the threshold was already passed before this frame's increment, so the
        // state swap below happens only on the crossing frame; e.g. 0.98 + 0.03 gives 1.01 and
        // swaps once, and the next frame sees true and skips it.
        var showNextTask = m_animTime >= AnimTimeHighlight;
        m_animTime += Time.deltaTime;
        if (m_animTime >= AnimTimeHighlight && !showNextTask)
        {
            currentTask.SetState(UITaskPanel.TaskState.Checked, SingletonMono<ColorManager>.Instance.TaskDone);
            if(nextTask != null)
            {
                nextTask.SetState(UITaskPanel.TaskState.UncheckedHighlight, SingletonMono<ColorManager>.Instance.StoryMission);
            }
        }
        // The condition stays true on every later frame while m_animateTaskCompleted remains set.
        if(m_animTime >= AnimTimeStop)
        {
            UIShowHide.AuxChangeLayout(Layout.back, true);
        }
    }

    /// <summary>
    /// Handler for UIMapEvents.OnUIFlash; it pulses the whole panel to 1.1x after a 0.4 s delay.
    /// </summary>
    public void OnUIFlash(string missionUID)
    {
        // only rock if our mission has been updated
        if (m_missionUID != missionUID) {
            return;
        }

        LeanTween.scale(GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1.1f), 0.4f).setLoopPingPong(1).setEase(LeanTweenType.easeInOutSine).setDelay(0.4f);
    }

    public void Init(string missionUID, bool daily, bool locked, bool animateTaskCompleted, bool allowFindOnMap)
    {
        // Systems are not setup yet
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        m_animateTaskCompleted = animateTaskCompleted;
        m_missionUID = missionUID;
        m_animTime = 0.0f;
        // The layers are filled before the UID checks, so even the early returns below leave daily
        // or story and lock set.
        m_layers.Clear();
        if( daily ) {
            m_layers.Add(Daily);
        }
        else {
            m_layers.Add(Story);
        }
        if( locked ) {
            m_layers.Add(Lock);
        }

        if(m_missionUID == null)
        {
            // With no mission, only the title is cleared; rows, icons and rewards stay as they
            // were, and ShowHideChildren is not called.
            m_title.text = null;
            return;
        }

        var mission = StateData.Inst.Missions.Find(m => m.UID == m_missionUID);
        DebugUtils.DevAssert(mission != null, "stateMission null");
        if (mission == null) {
            return; // Invalid UID
        }

        var missionConfig = ConfigData.Inst.GetMission(mission.MissionID);
        m_title.text = LS.Format(missionConfig.Name);
        if (m_description!=null) {
            m_description.text = LS.Format(missionConfig.Description);
        }
        m_titleImageBackground.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + missionConfig.BackgroundIcon);
        m_titleImageForeground.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + missionConfig.ForegroundIcon);

        // MapTaskItem
        for (var i = m_tasks.gameObject.transform.childCount - 1; i >= 0; --i) {
            GameObject.DestroyImmediate(m_tasks.gameObject.transform.GetChild(i).gameObject);
        }

        ConfigTask currentTask = null; // could be locked, but we highlight it either way
        for (var taskId = 0; taskId < missionConfig.GetNumTasks(); taskId++)
        {
            var task = missionConfig.GetTask(taskId);
            if (task == null) {
                continue;
            }

            var panel = Instantiate<UITaskPanel>(m_prefabTaskPanel);
            panel.GetComponent<RectTransform>().SetParent(m_tasks.gameObject.transform, false);
            panel.TaskText.text = LS.Format(task.Description);
            // Recomputed on every iteration with the same result. Example: CurrentTask 1 of 3
            // tasks gives rows 0 Checked, 1 UncheckedHighlight and 2 Unchecked.
            m_currentTask = mission.CurrentTask;
            if(animateTaskCompleted) {
                m_currentTask = StateManager.Instance.Memento.TaskCompletedIndex;
            }
            if (taskId > m_currentTask) {
                panel.SetState(UITaskPanel.TaskState.Unchecked, SingletonMono<ColorManager>.Instance.TaskReady);
            } else if (taskId == m_currentTask) {
                currentTask = task;
                // Adds the find-on-map layer only for the current task, and only when it has a
                // location and the caller allows it.
                if(!string.IsNullOrEmpty(task.Location) && allowFindOnMap) {
                    m_layers.Add(FindOnMap);
                }
                panel.SetState(UITaskPanel.TaskState.UncheckedHighlight, SingletonMono<ColorManager>.Instance.StoryMission);
            } else {
                panel.SetState(UITaskPanel.TaskState.Checked, SingletonMono<ColorManager>.Instance.TaskDone);
            }
        }
        
        // The mission image is shown only when a current task was found and its icon is not
        // UIPaths.Missing; otherwise it is hidden.
        if (currentTask != null && currentTask.NotificationIcon != UIPaths.Missing) {

            m_imageMission.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + currentTask.NotificationIcon);
            m_imageMission.gameObject.SetActiveIfNotActive(true);
        } else {
            m_imageMission.gameObject.SetActiveIfNotActive(false);
        }

        // MapResourceItem
        foreach (UIResourceItem item in m_resources.GetComponentsInChildren(typeof(UIResourceItem))) {
            GameObject.DestroyImmediate( item.gameObject);
        }

        // Only daily trade missions list resources, all taken from task 0: each row gets the item
        // config, the amount owned in StateInventory and the amount the recipe needs.
        if (mission.MissionType == MissionType.dailyTrade) {
            DebugUtils.DevAssert(missionConfig.GetNumTasks() == 1, "not one task for aid mission");
            var task = missionConfig.GetTask(0);
            var recipeItems = task.GetItems();
            DebugUtils.Assert(recipeItems != null, "recipeitems for dailytrad is null - should be verified");

            foreach (var recipeItem in recipeItems) {
                var configItem = ConfigData.Inst.GetItem(recipeItem.m_resourceID);
                var ownedAmount = StateInventory.Inst.GetAmount(configItem.ID);
                var item = Instantiate<UIResourceItem>(m_prefabResourceItem);
                item.Init(configItem, ownedAmount, recipeItem.m_amount);
                item.gameObject.GetComponent<RectTransform>().SetParent(m_resources.transform, false);
            }
        }

        // MapRewardItem
        foreach (UIRewardItem item in m_rewards.GetComponentsInChildren(typeof(UIRewardItem))) {
            GameObject.DestroyImmediate( item.gameObject);
        }

        // The lootbox has three fixed slots; a slot gets a reward row only when its amount is
        // above zero.
        var lootbox = ConfigData.Inst.GetLootBox(missionConfig.Rewards);

        if (lootbox.ItemAmount_1 > 0) {
            AddRewardItem(lootbox.ItemID_1, lootbox.ItemAmount_1);
        }
        if (lootbox.ItemAmount_2 > 0) {
            AddRewardItem(lootbox.ItemID_2, lootbox.ItemAmount_2);
        }
        if (lootbox.ItemAmount_3 > 0) {
            AddRewardItem(lootbox.ItemID_3, lootbox.ItemAmount_3);
        }

        // Applies the layer set gathered above to this panel's children.
        UIShowHideChildren.ShowHideChildren(this);
    }

    /// <summary>
    /// Adds one reward row under m_rewards with the item's inventory icon and a count such as "x5"
    /// for an amount of 5.
    /// </summary>
    void AddRewardItem(string resourceId, int amount)
    {
        var item = Instantiate<UIRewardItem>(m_prefabRewardItem);
        if (item != null) {
            item.gameObject.GetComponent<RectTransform>().SetParent(m_rewards.transform, false);
            item.gameObject.SetActive(true);
            var configItem = ConfigData.Inst.GetItem(resourceId);
            item.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon);
            item.Text.text = "x" + amount.ToString();
        }
    }

    /// <summary>
    /// Reads the mission's CurrentTask from state rather than m_currentTask, and returns without
    /// effect if the mission, task index, location or map node is missing. Otherwise it fades the
    /// welcome popup sound if it is inside one, plays a click, switches to the map layout, points
    /// the camera at the node and raises a flash event with the node's ID.
    /// </summary>
    public void FindOnMapClicked()
    {
        var mission = StateData.Inst.Missions.Find(m => m.UID == m_missionUID);
        DebugUtils.DevAssert(mission != null, "stateMission null");
        if (mission == null) {
            return; // Invalid UID
        }

        var missionConfig = ConfigData.Inst.GetMission(mission.MissionID);
        if (mission.CurrentTask < 0 || mission.CurrentTask >= missionConfig.GetNumTasks()) {
            return;
        }

        var task = missionConfig.GetTask(mission.CurrentTask);
        if (task.Location == null) {
            return;
        }

        var node = SingletonMono<MapNodeManager>.Instance.FindNode(task.Location);
        if (node == null) {
            return;
        }

        var popup = GetComponentInParent<UIMissionWelcomePopup>();
        if (popup != null) {
            popup.FadeMissionWelcomeSound();
        }

        SingletonMono<UIMap>.Instance.ClickSound(); 
        UIShowHide.AuxChangeLayout(Layout.map, true);
        SingletonMono<CameraManager>.Instance.PointCameraAt(node.gameObject.transform.position, 0);

        UIMapEvents.NotifyUIFlash(node.ID);
    }
		
    /// <summary>
    /// Explicit implementation of the interface's gameObject property, returning this component's
    /// GameObject.
    /// </summary>
    UnityEngine.GameObject UIShowHideChildrenLayerIfc.gameObject { get { return gameObject; } }
}
