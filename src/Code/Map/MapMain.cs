/*
 * Drives the map scene's lifecycle through Unity callbacks. Awake sends control to the start scene
 * when the application object doesn't exist yet; Start centres the camera on the convoy's saved
 * node, builds storms, sets up map tutorials and marks the scene initialized. Update then does
 * per-frame work: a one-time replay of earlier tutorials, a one-time vehicle and turret cache once
 * bundle loading is idle, and level-based tutorial triggers. LateUpdate runs a short frame
 * countdown, which Start sets through m_showMissionWelcome, to open the mission welcome layout a
 * frame later.
 */
using UnityEngine;

public class MapMain : SingletonMono<MapMain>
{
    /// <summary>
    /// Player level at which Update fires a story tutorial trigger, on every frame while the level
    /// matches.
    /// </summary>
    private const int RevealSamLavel = 7;
    /// <summary>
    /// Mission welcome is scheduled only for levels above this, and only when the session has not
    /// started yet.
    /// </summary>
    private const int ShowMissionWelcomeAfterLevel = 6;

    [SerializeField]
    private Scenes m_levelName = Scenes.Map;    // to be overridden in every scene

    private bool m_initialized = false;
    /// <summary>
    /// Set after vehicles and turrets are cached, so Update asks the bundle manager only until the
    /// first idle frame.
    /// </summary>
    private bool m_assetsCached = false;

    public bool Initialized { get { return m_initialized; } }

    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    protected override void Awake()
    {
        base.Awake();

        // The scene cannot run without the application object, so the start scene is loaded and
        // this scene is recorded in LevelToLoad.
        if (!GameApplication.Created)
        {
            GameApplication.LevelToLoad = m_levelName;
            Application.LoadLevel(Scenes.AppStart.ToString());
            return;
        }
    }

    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    protected void Start()
    {
        Resources.UnloadUnusedAssets();

        CombatMapParameters combatParams = GetComponent<CombatMapParameters>();
        DebugUtils.Assert(combatParams != null, "need CombatMapParameters");

        if (SingletonMono<MapConvoy>.Created)
        {
            StateData state = StateManager.Instance.StateData;
            StateConvoy convoyState = state.Convoy;

            // The saved node id must exist in the map config; the camera is placed at its x and z
            // with height zero.
            if (convoyState.CurrentNode != null)
            {
                ConfigNode node = ConfigManager.Instance.ConfigMap.FindNode(convoyState.CurrentNode);
                DebugUtils.Assert(node != null, "map and save game is out of sync");

                var pos = new Vector3(node.Pos.x, 0.0f, node.Pos.z);
                SingletonMono<CameraManager>.Instance.Init(pos);
            }

            SingletonMono<MapNodeManager>.Instance.BuildStorms();
            SingletonMono<MapTutorial>.Instance.Init();

            TutorialEvents.NotifyTutorialPush("tc.map_tutorial");
            TutorialEvents.NotifyTutorialPush("tc.intro");
            TutorialEvents.NotifyTutorialTrigger("mt.intro");

            // The intro container is popped again right after being pushed when none of its items
            // are active.
            if(!SingletonMono<TutorialManager>.Instance.TutorialContainerHasActiveItems("tc.intro"))
            {
              TutorialEvents.NotifyTutorialPop("tc.intro");
            }
            LS.SaveLocalHints();
        }

        UIMapEvents.NotifyShowTutorialDone();
        UICombatEvents.NotifyCombatStart();

        m_initialized = true;

        if (GameApplication.Instance.ProfileTimeToPlay)
        {
            GameApplication.Instance.ProfileTimeToPlay = false;
            AnalyticsHub.LogProfile(AnalyticsHub.ProfileEnum.TimeToPlay, Time.realtimeSinceStartup);
        }

        UIShowHide.AuxChangeLayout("map", true);
        UIShowHide.ClearHistory();

        // GameStarted is read before StartGame below, so the welcome is scheduled only on the
        // first map entry of a session.
        if (!StateManager.Instance.Memento.Session.GameStarted && StateData.Inst.Level > ShowMissionWelcomeAfterLevel)
        {
            m_showMissionWelcome = 1;  // after a few frames
        }
        StateManager.Instance.Memento.Session.StartGame();
    }

    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    protected void OnEnable()
    {
        UIShowHide.OnLayoutChangedDelegate += OnLayoutChanged;
    }

    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    protected void OnDisable()
    {
        UIShowHide.OnLayoutChangedDelegate -= OnLayoutChanged;
    }

    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    public void OnLayoutChanged(string layout)
    {
        Camera camera = Camera.main;
        if (Camera.main == null)
        {
            camera.gameObject.SetActive(true);
        }
    }

    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    protected void Update()
    {
        if (!GameApplication.Instance.PreviousTutorialsLoaded)
        {
            SingletonMono<TutorialManager>.Instance.ExecutePreviouslyActive();
            GameApplication.Instance.PreviousTutorialsLoaded = true;
        }

        // Called every frame here as well as once in Start.
        SingletonMono<MapNodeManager>.Instance.BuildStorms();

        if (!m_assetsCached && GameApplication.Instance.AssetBundleManager.IsIdle(false))
        {
            AssetLoader.CacheVehiclesAndTurrets();
            m_assetsCached = true;
        }

        if(StateData.Inst.Level == RevealSamLavel)
        {
          if(SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.story_sam.sam"))
          {
            TutorialEvents.NotifyTutorialTrigger("mt.story_sam2.start");
          }else{
            TutorialEvents.NotifyTutorialTrigger("mt.story_sam.start");
          }
        }

        if(StateData.Inst.Level == ConfigConsts.Inst.MinLevelDailyMissions)
        {
          TutorialEvents.NotifyTutorialTrigger("mt.story_dj.start");
        }
    }

    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    int m_showMissionWelcome = -1;  // hack

    /// <summary>
    /// m_showMissionWelcome counts down only while the layout is "map". Example: Start sets 1; the
    /// first map frame sees 1, may open playerName, and drops to 0; the next frame opens
    /// missionWelcome and drops to -1.
    /// </summary>
    void LateUpdate()
    {
        if(UIShowHide.CurrentLayout == "map" && StateData.Inst.Level > 1)
        {
            SingletonMono<AndroidGPHub>.Instance.Init();
        }

        if (UIShowHide.CurrentLayout == "map")
        {
            // Do this for several frames because the hint manager loads first map hints first frame
            if (m_showMissionWelcome == 0)
            {
                UIShowHide.AuxChangeLayout("missionWelcome", true);
            }
            else if (string.IsNullOrEmpty(StateData.Inst.Name) && StateData.Inst.Level >= ConfigConsts.Inst.MinLevelPVP)
            {
                UIShowHide.AuxChangeLayout("playerName", true);
            }

            // The count stops at -1, so the welcome opens at most once per schedule.
            if (m_showMissionWelcome >= 0)
            {
                m_showMissionWelcome--;
            }
        }
    }
    // +++++++++++++++++++++++++++++++++++++++++++++++++++

    public void ClickSound()
    {
        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.Click, 0.5f);
    }
}
