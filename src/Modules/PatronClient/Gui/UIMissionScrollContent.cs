/*
 * Fills its own transform with up to three mission panels in fixed group order: daily trade, daily
 * fight, then story. Init runs on enable and on each OnUpdateUI event once GameApplication exists.
 * It clears the memento's seen missions and destroys every existing child. It then picks the first
 * mission of each type in StateData.Inst.Missions and instantiates a panel for it. Daily groups
 * appear only at or above MinLevelDailyMissions and show an empty placeholder when no mission of
 * that type exists. The story group is left out when there is none, and the memento save is
 * requested at the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMissionScrollContent : MonoBehaviour
{
    /// <summary>
    /// Passed negated as allowFindOnMap, so panels inside the welcome popup never get the
    /// find-on-map layer.
    /// </summary>
    [SerializeField]
    private bool m_welcomePopup; // held by map or popup
    [SerializeField]
    private GameObject m_prefabMissionPanel;
    [SerializeField]
    private GameObject m_prefabEmptyPanel;
    
    protected void Awake()
    {
        DebugUtils.Assert(m_prefabMissionPanel != null, "m_prefabMissionPanel");
        DebugUtils.Assert(m_prefabEmptyPanel != null, "m_prefabEmptyPanel");
    }

    protected void OnEnable()
    {
        UIMapEvents.OnUpdateUI += OnUpdateUI;
        // Called on enable without the GameApplication.Created check that OnUpdateUI applies.
        Init();
    }

    protected void OnDisable()
    {
        UIMapEvents.OnUpdateUI -= OnUpdateUI;
    }
    
    public void OnUpdateUI()
    {
        // Systems are not setup yet
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        Init();
    }

    public void Init()
    {
        StateManager.Instance.Memento.ClearSeenMissions();

        // Removes all children from the last index down; DestroyImmediate keeps childCount
        // accurate while the loop runs.
        for (var i = transform.childCount - 1; i >= 0; --i) {
            GameObject.DestroyImmediate(transform.GetChild(i).gameObject);
        }

        // groups: 0 = daily trade, 1 = daily fight, 2 = story
        for (var i = 0; i < 3; i++) {
            StateMission mission = null;
            //only show 1 daily mission per type
            for (var m = 0; m < StateData.Inst.Missions.Count; m++) {
                switch (i) {
                    case 0:
                        if(StateData.Inst.Missions[m].MissionType == MissionType.dailyTrade)
                        {
                            mission = StateData.Inst.Missions[m];
                        }
                    break;
                    case 1:
                        if(StateData.Inst.Missions[m].MissionType == MissionType.dailyFight)
                        {
                            mission = StateData.Inst.Missions[m];
                        }
                    break;
                    case 2:
                        if(StateData.Inst.Missions[m].MissionType == MissionType.story)
                        {
                            mission = StateData.Inst.Missions[m];
                        }
                    break;
                }
                if(mission != null)
                {
                    break;
                }
            }

            switch (i) {
                case 0:
                // Below the level threshold the daily group adds nothing, not even the empty
                // placeholder.
                if(StateData.Inst.Level < ConfigConsts.Inst.MinLevelDailyMissions) {
                    break;
                }
                if (mission == null) {
                    var panel = Instantiate(m_prefabEmptyPanel);
                    DebugUtils.Assert(panel.GetComponent<UIMissionWelcomeEmptyPanel>() != null, "no UIMissionWelcomeEmptyPanel");
                    panel.GetComponent<UIMissionWelcomeEmptyPanel>().Init(MissionType.dailyTrade);
                    panel.transform.SetParent(transform, false);
                } else {
                    var panel = Instantiate(m_prefabMissionPanel);
                    DebugUtils.Assert(panel.GetComponent<UIMissionPanel>() != null, "no UIMissionPanel");
                    // Daily panel: no lock layer and no task animation.
                    panel.GetComponent<UIMissionPanel>().Init(mission.UID, true, false, false, !m_welcomePopup);
                    panel.transform.SetParent(transform, false);
                }
                break;
                case 1:
                if(StateData.Inst.Level < ConfigConsts.Inst.MinLevelDailyMissions) {
                    break;
                }
                if (mission == null) {
                    var panel = Instantiate(m_prefabEmptyPanel);
                    DebugUtils.Assert(panel.GetComponent<UIMissionWelcomeEmptyPanel>() != null, "no UIMissionWelcomeEmptyPanel");
                    panel.GetComponent<UIMissionWelcomeEmptyPanel>().Init(MissionType.dailyFight);
                    panel.transform.SetParent(transform, false);
                } else {
                    var panel = Instantiate(m_prefabMissionPanel);
                    DebugUtils.Assert(panel.GetComponent<UIMissionPanel>() != null, "no UIMissionPanel");
                    panel.GetComponent<UIMissionPanel>().Init(mission.UID, true, false, false, !m_welcomePopup);
                    panel.transform.SetParent(transform, false);
                }
                break;
                case 2:
                if (mission != null) {
                    var panel = Instantiate(m_prefabMissionPanel);
                    DebugUtils.Assert(panel.GetComponent<UIMissionPanel>() != null, "no UIMissionPanel");
                    // Story panels pass daily as false, so they get the Story layer instead of
                    // Daily.
                    panel.GetComponent<UIMissionPanel>().Init(mission.UID, false, false, false, !m_welcomePopup);
                    panel.transform.SetParent(transform, false);
                }
                break;
            }
        }//for each group type

        // Saves the memento after its seen missions were cleared at the start of Init.
        StateManager.Instance.RequestSaveMemento(true);
    }
}
