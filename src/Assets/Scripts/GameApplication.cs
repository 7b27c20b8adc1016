/*
 * Persistent application singleton that drives startup scene loading, per-device tuning, app pause
 * handling, the in-game help SDK and a panel of debug tweakables. Every frame Update pumps the
 * game command queue. Once AppStartMain exists, it parses configs if flagged and loads the
 * requested scene when configs, the HTTP client and asset bundles are ready, reporting progress to
 * AppStartMain. Other code requests a scene by setting LevelToLoad, and Update clears it once
 * loading starts. A long pause reloads through the reset scene, and the tail of Update fires debug
 * and cheat actions from triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

// Singleton that manages config fetching
public class GameApplication : SingletonMonoPersistent<GameApplication> {

	/// <summary>
	/// Seconds (5 minutes). A 360 s absence exceeds this and forces a reset on resume; a 200 s
	/// absence does not.
	/// </summary>
	private const double        PauseTimeout = 5 * 60.0; // when the app is paused for more than X seconds -> reload map

	[SerializeField]
	private BuildMode           m_buildMode;
	/// <summary>
	/// Bit flags: IsFullServerGame and Update test single bits with &amp;, so several modes can be
	/// combined.
	/// </summary>
	private ServerMode          m_serverMode = ServerMode.Invalid;
	private Scenes              m_activeLevel = Scenes.Invalid;	
	private bool                m_isDeveloper = false;

	/// <summary>
	/// Appended to CurrentBundleVersion.Version to form FullBundleVersion.
	/// </summary>
	public string               m_bundleVersionSuffix;
    public com.adjust.sdk.Adjust m_adjust;

	public ServerMode ServerMode
	{
		get { return m_serverMode; }
		set { m_serverMode = value; }
	}

	/// <summary>
	/// True when any of the four server bits is set, e.g. DevServer alone or DevServer|SpreadSheet;
	/// SpreadSheet alone gives false.
	/// </summary>
	public bool IsFullServerGame { get { return (m_serverMode & (ServerMode.LocalServer | ServerMode.DevServer | ServerMode.VipServer | ServerMode.BetaProdServer)) != 0; } }
	public BuildMode BuildMode
	{
		get { return m_buildMode; }
		set { m_buildMode = value; }
	}

	public bool				IsDeveloper { get { return m_isDeveloper; } set { m_isDeveloper = value; } }
	public string           AssetBundleVariant = "high"; // high, medium low
	public string			FullBundleVersion { get { return CurrentBundleVersion.Version + m_bundleVersionSuffix; } }

	public static TweakableTrigger sm_twDumpState = new TweakableTrigger("Debug.Dump Player State to Console");
	public static TweakableTrigger sm_twDumpConfig = new TweakableTrigger("Debug.Dump Config to Console");
	public static TweakableTrigger sm_twAssert = new TweakableTrigger("Debug.Cause Assert");
	public static TweakableTrigger sm_twConsole = new TweakableTrigger("Debug.Show console");
	public static TweakableTrigger sm_noTutorials = new TweakableTrigger("Debug.No Tutorials", KeyCode.R);
	public static TweakableTrigger sm_localization = new TweakableTrigger("Debug.Localization", KeyCode.Z);
	public static TweakableTrigger sm_forceiPadProOn = new TweakableTrigger("Debug.Force iPad Pro ON");
	public static TweakableTrigger sm_forceiPadProOff = new TweakableTrigger("Debug.Force iPad Pro OFF");

	public static TweakableTrigger sm_twSendEcho = new TweakableTrigger("Server.Send ECHO command");
	public static TweakableTrigger sm_twReset = new TweakableTrigger("Server.Reset connection (and client)");
	public static TweakableTrigger sm_twFlush = new TweakableTrigger("Server.Flush");
	public static TweakableTrigger sm_twResetUser = new TweakableTrigger("Server.RESET SAVE GAME");
	public static TweakableTrigger sm_twSetDelay = new TweakableTrigger("Server.Hack Set Delay 1500msec");
	public static TweakableTrigger sm_twSetDelay5 = new TweakableTrigger("Server.Hack Set Delay 5000msec");
	public static TweakableTrigger sm_twFastForward = new TweakableTrigger("Server.Hack Fast Forward 60sec");
	public static TweakableTrigger sm_twFastForward1h = new TweakableTrigger("Server.Hack Fast Forward 1h");

	public static TweakableTrigger	sm_twCheatResources = new TweakableTrigger("Cheat.Give 10 resources", KeyCode.Alpha0);
	public static TweakableTrigger	sm_twCheatXPNextLevel = new TweakableTrigger("Cheat.Take me to the next level! (xp)", KeyCode.L);
	public static TweakableTrigger	sm_twCheatXP = new TweakableTrigger("Cheat.Give 100 xp");
	public static TweakableTrigger	sm_twCheatXP1000 = new TweakableTrigger("Cheat.Give 1000 xp");
	public static TweakableTrigger	sm_twCheatCoins = new TweakableTrigger("Cheat.Give 1000 coins", KeyCode.Alpha9);
	public static TweakableTrigger	sm_twCheatPremium = new TweakableTrigger("Cheat.Give 100 premium");
	public static TweakableTrigger	sm_twCheatPremium100000 = new TweakableTrigger("Cheat.Give 100000 premium");

	public static TweakableTrigger	sm_twSpawnPVE = new TweakableTrigger("Cheat.Hack Spawn PVE");
	public static TweakableTrigger	sm_twForceTreasure = new TweakableTrigger("Cheat.Hack Force Treasure");
	public static TweakableTrigger	sm_twForceAmbush = new TweakableTrigger("Cheat.Hack Force Ambush");

	public static TweakableTrigger	sm_twQualityUp = new TweakableTrigger("Render.Graphics Quality Up");
	public static TweakableTrigger	sm_twQualityDown = new TweakableTrigger("Render.Graphics Quality Down");
	public static TweakableTrigger	sm_twResetAndroidPerf = new TweakableTrigger("Render.Reset Android Performance Level");

	/// <summary>
	/// Prefix length used when gathering renderers by name: default 8, range 1 to 32.
	/// </summary>
	public static TweakableInt		sm_twGatherRenderersSubString = new TweakableInt("Render.Gather Renderers Sub String",8,1,32);
	public static TweakableTrigger	sm_twGatherRenderersByName = new TweakableTrigger("Render.Gather Renderers by Name");
	public static TweakableTrigger	sm_twGatherRenderersByLayer = new TweakableTrigger("Render.Gather Renderers by Layer");
	public static TweakableTrigger	sm_twGatherRenderersByShader = new TweakableTrigger("Render.Gather Renderers by Shader");
	/// <summary>
	/// Records which gather mode built sm_twListRenderers, so the toggle pass knows whether a
	/// trigger's short name is a layer, a name prefix or a shader name.
	/// </summary>
	private static RenderEnum		sm_renderEnum = RenderEnum.Invalid;
	public static List<TweakableTrigger> sm_twListRenderers = new List<TweakableTrigger>();

	public static TweakableTrigger sm_twDeviceClipboard = new TweakableTrigger("Info.Copy DeviceUID(Omniata) to clipboard");
	public static TweakableTrigger sm_twIdfaClipboard = new TweakableTrigger("Info.Copy IDFA to clipboard");


	public static TweakableBool	sm_twCombatFOW = new TweakableBool("Combat.FOW", true, KeyCode.F);
	public static TweakableBool	sm_twCombatWin = new TweakableBool("Cheat.Combat Instant WIN", false, KeyCode.I);

	private static TweakableTrigger sm_twAllocMem = new TweakableTrigger("Debug.Alloc 10Mb");
	/// <summary>
	/// Holds the 10 MB blocks from the Alloc trigger so they stay referenced.
	/// </summary>
	private List<byte[]> m_debugMem = new List<byte[]>();

	// Configuration
	private static Scenes           m_levelToLoad = Scenes.Invalid;
	/// <summary>
	/// Setting a scene here is how a load is requested; Update starts it once every readiness check
	/// passes, then resets it to Invalid.
	/// </summary>
	public static Scenes LevelToLoad
	{
		get { return m_levelToLoad; }
		set { m_levelToLoad = value; }
	}

	public Scenes ActiveLevel
	{
		get { return m_activeLevel; }
		set { m_activeLevel = value; }
	}

	private CombatMapSetup          m_mapSetup = null;
	public CombatMapSetup MapSetup
	{
		get { return m_mapSetup; }
		set { m_mapSetup = value; }
	}

	private bool                    m_TutorialInEditor = false;
	public bool TutorialInEditor
	{
		get { return m_TutorialInEditor; }
		set { m_TutorialInEditor = value; }
	}

	private int                     m_combatSetupNumber = 0;
	public int CombatSetupNumber
	{
		get { return m_combatSetupNumber; }
		set { m_combatSetupNumber = value; }
	}

	private int                     m_devicePerfLevel = 0;
	public int DevicePerfLevel
	{
		get { return m_devicePerfLevel; }
		set { m_devicePerfLevel = value; }
	}

	private bool                    m_previousTutorialsLoaded = false;
	public bool PreviousTutorialsLoaded
	{
		get { return m_previousTutorialsLoaded; }
		set { m_previousTutorialsLoaded = value; }
	}

	private bool                    m_applicationUnpaused = false;
	public bool ApplicationUnpaused
	{
		get { return m_applicationUnpaused; }
		set { m_applicationUnpaused = value; }
	}

	private bool                    m_applicationPaused = false;
	private DateTime				m_dtPauseTime;

	private int						m_mapMusicClipNum = 0;
	public int MapMusicClipNum
	{
		get { return m_mapMusicClipNum; }
		set { m_mapMusicClipNum = value; }
	}

	// Server stuff
	private AssetBundleManager		m_assetBundleManager;
	public AssetBundleManager AssetBundleManager
	{
		get { return m_assetBundleManager; }
	}

	private bool					m_profileTimeToPlay = false;
	public bool ProfileTimeToPlay
	{
		get { return m_profileTimeToPlay; }
		set { m_profileTimeToPlay = value; }
	}

	private bool					m_profileLoadingAssets = false;

	/// <summary>
	/// Write-only; when set, the next Update past the AppStartMain check starts ParseConfigs and
	/// clears the flag in the same frame.
	/// </summary>
	private bool					m_configsPending = false;
	public bool ConfigsPending
	{
		set { m_configsPending = value; }
	}

	/// <summary>
	/// Stays null until Update installs the SDK just before the first scene load; ShowHelpshift and
	/// updateMetaData do nothing while it is null.
	/// </summary>
	private Helpshift.HelpshiftSdk	m_help;
	public Helpshift.HelpshiftSdk Help
	{
		get { return m_help; }
	}

	private int						m_helpshiftNotifications = 0;
	public int HelpshiftNotifications
	{
		get { return m_helpshiftNotifications; }
	}
	private bool					m_helpshiftShowing;
	public bool HelpshiftShowing
	{
		get { return m_helpshiftShowing; }
	}
	public bool						HasGameCenter { get; set; }

	// Device stuff
	private AsyncOperation			m_asyncLoad = null;
	private int						m_memoryWarningCount = 0;
	/// <summary>
	/// Set when the additive scene load finishes; the next frame's Update consumes it and calls
	/// PostStartInit, so that call runs one frame after DestroyAppStartPost.
	/// </summary>
	private bool					m_doPostStartInit = false;
	private string					m_systemLanguage;
	public string SystemLanguage
	{
		get { return m_systemLanguage; }
	}

	private bool					m_forceiPadProOn = false;
	private bool					m_forceiPadProOff = false;

	/// <summary>
	/// The debug force flags win over detection. Otherwise the device model must match one of the
	/// three listed, configs must be loaded and the feature switch must be on; the NVIDIA tablet
	/// counts here too.
	/// </summary>
	public bool IsiPadPro
	{
		get
		{
			if (m_forceiPadProOn) return true;
			if (m_forceiPadProOff) return false;
			return (SystemInfo.deviceModel.Equals("iPad6,7") || SystemInfo.deviceModel.Equals("iPad6,8") || SystemInfo.deviceModel.Equals("NVIDIA SHIELD Tablet")) && ConfigManager.Instance.IsLoaded && ConfigConsts.Inst.EnableiPadProFeatures;
		}
	}
	/// <summary>
	/// Shares the iPad Pro force flags, so forcing iPad Pro on also reports a Shield.
	/// </summary>
	public bool IsNVIDIAShield
	{
		get
		{
			if (m_forceiPadProOn) return true;
			if (m_forceiPadProOff) return false;
			return (SystemInfo.deviceModel.Equals("NVIDIA SHIELD Tablet")) && ConfigManager.Instance.IsLoaded && ConfigConsts.Inst.EnableiPadProFeatures;
		}
	}

	/// <summary>
	/// Default used until a scene load replaces it from the device perf config or from
	/// ConfigConsts.
	/// </summary>
	private float					m_selectRadius = 10;
	public float SelectRadius
	{
		get { return m_selectRadius; }
		set { m_selectRadius = value; }
	}

	private float					m_defaultCombatZoom = 130;
	public float DefaultCombatZoom
	{
		get { return m_defaultCombatZoom; }
		set { m_defaultCombatZoom = value; }
	}

    /// <summary>
    /// Clears server mode, the pending scene, map setup and the tutorial and developer flags; build
    /// mode, active level, device tuning and help state are left unchanged.
    /// </summary>
    public void Reset()
    {
        m_serverMode = ServerMode.Invalid;
        m_levelToLoad = Scenes.Invalid;
        m_mapSetup = null;

        m_previousTutorialsLoaded = false;
		m_isDeveloper = false;
	}

    /// <summary>
    /// Caps the frame rate at 60 and creates the asset bundle manager from its prefab; Update
    /// relies on that manager for load progress.
    /// </summary>
    protected void Start()
    {
		m_systemLanguage = Application.systemLanguage.ToString();
        m_profileTimeToPlay = true;
		Application.targetFrameRate = 60;
        m_assetBundleManager = Utilities.InstantiateAsset(UIPaths.PrefabAssetBundleManager, Vector3.zero, Quaternion.identity, true).GetComponent<AssetBundleManager>();

		m_helpshiftNotifications = 0;
		m_helpshiftShowing = false;

        DebugUtils.DevAssert(m_adjust != null, "m_adjust null");
    }

    /// <summary>
    /// Hooks the log stream while enabled; OnDisable unhooks it so the handler does not stay
    /// registered.
    /// </summary>
    protected void OnEnable() {
        Application.logMessageReceived += HandleLog;
    }
    protected void OnDisable() {
        base.OnDisable();
        Application.logMessageReceived -= HandleLog;
    }
    public bool DevelopmentBuild() {
        return m_buildMode == BuildMode.Integration || m_buildMode == BuildMode.Nightly;
    }
    /// <summary>
    /// Pauses the editor player on any logged exception so it stops at the failure point; other log
    /// types pass through.
    /// </summary>
    protected void HandleLog(string logString, string stackTrace, LogType type) {
        if (type == LogType.Exception) {
            Debug.Break();
        }
    }
    /// <summary>
    /// The command queue is pumped before the early return below, so commands keep flowing even
    /// before AppStartMain exists.
    /// </summary>
    protected void Update() {
		float progress = 0;
		long bytesLoaded = 0;
		long bytesTotal = 0;


        GameCommandQueue.Instance.Update();
        if (sm_twQualityUp.Value) {
            QualitySettings.IncreaseLevel();
			Shader.globalMaximumLOD = 9999;
		}
        if (sm_twQualityDown.Value) {
            QualitySettings.DecreaseLevel();
			Shader.globalMaximumLOD = 200;
		}
        if (sm_twResetAndroidPerf.Value) {
            if (SingletonMono<AndroidHub>.Created) {
                SingletonMono<AndroidHub>.Instance.ResetAndroidPerf();
            }
        }

        // In SpreadSheet mode the scene can load without the HTTP client finishing setup.
        bool bSpreadSheetDebugMode = (m_serverMode & ServerMode.SpreadSheet) != 0;

		// wait for database context (if editor)
		if (SingletonMono<AppStartMain>.Created == false) {
			return;
		}

		// Starts the config coroutine once per request by clearing the flag in the same frame.
		if (m_configsPending == true) {
			StartCoroutine(ParseConfigs());
			m_configsPending = false;
		}

		// A load needs a requested scene, loaded configs and a live HTTP client. The checks below
		// also require an empty command queue and no async load in progress, so a load never
		// starts while commands or another load are in flight.
		if (m_levelToLoad != Scenes.Invalid && ConfigManager.Instance.IsLoaded && SingletonMonoPersistent<GameHTTPClient>.Instance.ClientState != ClientState.Invalid) {

			if (SingletonMonoPersistent<GameHTTPClient>.Instance.SetupState == SetupState.Done || bSpreadSheetDebugMode) {
				if (GameCommandQueue.Instance.Empty && m_asyncLoad == null) {

					// Installed once, on the first frame a load is ready, using the player UID
					// from the HTTP client.
					if (m_help == null) {
						m_help = Helpshift.HelpshiftSdk.getInstance();
						Dictionary<string, System.Object> config = new Dictionary<string, System.Object>();
						config.Add("unityGameObject", UIPaths.ObjectGameApplication);
						m_help.install("YOUR_HELPSHIFT_API_KEY", "studio.helpshift.example", "YOUR_HELPSHIFT_APP_ID", config);
						m_help.setUserIdentifier(SingletonMonoPersistent<GameHTTPClient>.Instance.PlayerUID);
						m_help.getNotificationCount(true);
					}

					// InitAssetBundles and CacheCombatAssets return false while still working, so
					// this block retries every frame until both succeed. Meanwhile the else
					// branches feed bundle progress to the loading screen.
					if (AssetLoader.InitAssetBundles(m_levelToLoad) == true) {
						if (AssetLoader.CacheCombatAssets(m_levelToLoad) == true) {
							if (m_profileLoadingAssets == true) {
								AnalyticsHub.LogEndProfile(AnalyticsHub.ProfileEnum.LoadLevelBundle, m_levelToLoad.ToString());
								m_profileLoadingAssets = false;
							}
							SingletonMonoPersistent<AudioController>.Instance.Init();

							// The device model with spaces replaced is the lookup key; a device
							// missing from the perf config falls back to the ConfigConsts
							// defaults.
							m_devicePerfLevel = ConfigManager.Instance.ConfigData.GetDevicePerfLevel(GetDeviceModel());
							ConfigDevicePerf config = ConfigData.Inst.GetDevicePerf(GetDeviceModel());
							if (config != null)
							{
                                m_selectRadius = config.SelectRadius;
								m_defaultCombatZoom = config.DefaultCombatZoom;
							}
							else
							{
								m_selectRadius = ConfigConsts.Inst.DefaultSelectRadius;
								m_defaultCombatZoom = ConfigConsts.Inst.DefaultCombatZoom;
							}
							if (SingletonMono<AndroidHub>.Created) {
								SingletonMono<AndroidHub>.Instance.InitAndroidPerf();
								SingletonMono<AndroidHub>.Instance.InitAndroidSelectRadius();
								SingletonMono<AndroidHub>.Instance.InitAndroidCombatZoom();
							}

							// Cancels running tweens before switching scenes.
							LeanTween.cancelAll(false);
							m_activeLevel = m_levelToLoad;

							// Map and Combat load additively and asynchronously after the pre-load
							// start screen is destroyed; any other scene replaces the current one
							// synchronously.
							if (m_levelToLoad == Scenes.Map || m_levelToLoad == Scenes.Combat) {
								SingletonMono<AppStartMain>.Instance.DestroyAppStartPre();
								m_asyncLoad = Application.LoadLevelAdditiveAsync(m_levelToLoad.ToString());
							} else {
								Application.LoadLevel(m_levelToLoad.ToString());
							}

							// Cleared so the same scene is not requested again next frame.
							m_levelToLoad = Scenes.Invalid;
						} else {
							progress = Mathf.Clamp01(m_assetBundleManager.GetAssetProgress());
							m_assetBundleManager.GetProgressInBytes(out bytesLoaded, out bytesTotal);
						}
					} else {
						// Begins the bundle-load profile only on the first waiting frame; the
						// success path above ends it once.
						if (m_profileLoadingAssets == false) {
							AnalyticsHub.LogBeginProfile(AnalyticsHub.ProfileEnum.LoadLevelBundle);
							m_profileLoadingAssets = true;
						}
						progress = Mathf.Clamp01(m_assetBundleManager.GetAssetProgress());
						m_assetBundleManager.GetProgressInBytes(out bytesLoaded, out bytesTotal);
					}
				}
			}
		}


		 
		// Checked before the async-load test, so PostStartInit runs on the frame after completion.
		if (m_doPostStartInit == true) {
			m_doPostStartInit = false;
			SingletonMonoPersistent<GameHTTPClient>.Instance.PostStartInit();
		}

		// Async scene progress takes precedence. Otherwise the bundle progress from above is
		// shown, which stays 0 with 0 bytes on frames where no bundle branch ran.
		if (m_asyncLoad != null) {
			if (m_asyncLoad.isDone == true) {
				m_doPostStartInit = true;
				SingletonMono<AppStartMain>.Instance.DestroyAppStartPost();
				m_asyncLoad = null;
			} else {
				SingletonMono<AppStartMain>.Instance.SetLoadProgress(m_asyncLoad.progress, bytesLoaded, bytesTotal);
			}
		} else {
			SingletonMono<AppStartMain>.Instance.SetLoadProgress(progress, bytesLoaded, bytesTotal);
		}


        if (sm_twDumpState.Value) {
        }
        if (sm_twDumpConfig.Value) {
        }
        if (sm_twAssert.Value) {
            DebugUtils.Assert(false, "Testing assert");
        }
        if (sm_twConsole.Value) {
            if (SingletonMonoPersistent<UberLoggerAppWindow>.Created) {
                SingletonMonoPersistent<UberLoggerAppWindow>.Instance.ShowConsole();
            }
        }

		if (sm_twIdfaClipboard.Value) {
			Pasteboard.SetPasteboardString (Pasteboard.GetIDFA ());
		}

		if (sm_twDeviceClipboard.Value) {
			Pasteboard.SetPasteboardString (SystemInfo.deviceUniqueIdentifier);
		}

        if (sm_twReset.Value) {
            Application.LoadLevel(Scenes.ResetConnection.ToString());
        }
		// Clears the stored user key, settings and memento, forces a save, then reloads through
		// the reset scene.
		if (sm_twResetUser.Value) {
			StateManager.Instance.ResetUserIdKey();
			StateManager.Instance.Settings.ResetSettings();
			StateManager.Instance.Memento.Reset();
			StateManager.Instance.SaveSettings();

			StateManager.Instance.RequestSaveMemento(true);
			Application.LoadLevel(Scenes.ResetConnection.ToString());

		}
		if (sm_twFlush.Value) {
            GameFlushCommand.DoIt();
        }
		if (sm_twCheatResources.Value) {
			GameHackSummonResources.DoIt(10);
            UIMapEvents.NotifyUpdateInventory();
		}
        if (sm_twCheatXP.Value) {
			SingletonMono<TutorialManager>.Instance.CompleteActiveTutorials();
            GameHackGainXP.DoIt(100);
            UIMapEvents.NotifyUpdateInventory();
        }
        if (sm_noTutorials.Value) {
            SingletonMono<TutorialManager>.Instance.DisableTutorials();
        }
        if (sm_localization.Value) {
            LS.ToggleLocalizationDebug();
        }
        // Grants exactly the missing XP: if level L+1 needs 500 XP and the player has 320, it
        // grants 180.
        if (sm_twCheatXPNextLevel.Value) {
            if (StateData.Inst != null && ConfigData.Inst != null) {
				SingletonMono<TutorialManager>.Instance.CompleteActiveTutorials();
                GameHackGainXP.DoIt(ConfigData.Inst.GetPlayerLevel(StateData.Inst.Level + 1).XP - StateData.Inst.XP);
                UIMapEvents.NotifyUpdateInventory();
            }
        }
        if (sm_twCheatXP1000.Value) {
			SingletonMono<TutorialManager>.Instance.CompleteActiveTutorials();
            GameHackGainXP.DoIt(1000);
            UIMapEvents.NotifyUpdateInventory();
        }
        if (sm_twCheatCoins.Value) {
            GameHackGainCoins.DoIt(1000);
            UIMapEvents.NotifyUpdateInventory();
        }
        if (sm_twCheatPremium.Value) {
            GameHackGainPremium.DoIt(100);
            UIMapEvents.NotifyUpdateInventory();
        }
        if (sm_twCheatPremium100000.Value) {
            GameHackGainPremium.DoIt(100000);
            UIMapEvents.NotifyUpdateInventory();
        }

		if (sm_twSpawnPVE.Value) {
			SingletonMono<TutorialManager>.Instance.CompleteActiveTutorials();
			GameHackSpawnPVEBattle.DoIt(StateConvoy.Inst.CurrentNode);
		}
		if (sm_twForceTreasure.Value) {
			SingletonMono<TutorialManager>.Instance.CompleteActiveTutorials();
			GameHackForceTreasure.DoIt();
		}
		if (sm_twForceAmbush.Value) {
			SingletonMono<TutorialManager>.Instance.CompleteActiveTutorials();
			GameHackForceAmbush.DoIt();
		}

		if (sm_twSetDelay.Value){
			GameHackSetCommandDelay.DoIt(1500);
		}
		if (sm_twSetDelay5.Value){
			GameHackSetCommandDelay.DoIt(5000);
		}
		if (sm_twFastForward.Value){
			GameHackFastForward.DoIt(60);
		}
		if (sm_twFastForward1h.Value){
			// 60*60*1 = 3600 seconds.
			GameHackFastForward.DoIt(60*60*1);
		}

		// The two force triggers are mutually exclusive: each clears the other flag.
		if (sm_forceiPadProOn.Value)
		{
			m_forceiPadProOn = true;
			m_forceiPadProOff = false;
		}
		if (sm_forceiPadProOff.Value)
		{
			m_forceiPadProOff = true;
			m_forceiPadProOn = false;
		}


		if (sm_twAllocMem.Value){
			m_debugMem.Add(new byte[10 * 1024 * 1024]);
		}
    }

	/// <summary>
	/// When a gather trigger fires, rebuilds the renderer trigger list, first removing the old
	/// triggers from the manager. It then flips visibility for every trigger that fired.
	/// </summary>
	private void DebugToggleRenderers() {
		if (sm_twGatherRenderersByLayer.Value) {
			sm_renderEnum = RenderEnum.Layer;
			// remove old layers
			foreach (TweakableTrigger tw in sm_twListRenderers) { 
				TweakbleManager.RemoveTweakable(tw);
			}
			sm_twListRenderers.Clear();
			// add the ones found
			for(int i=0 ; i<32 ; ++i) {
				string layerName = LayerMask.LayerToName(i);
				if (string.IsNullOrEmpty(layerName) == false) {
					sm_twListRenderers.Add(new TweakableTrigger("Render." + layerName));
				}
			}
		}
		if (sm_twGatherRenderersByName.Value) {
			sm_renderEnum = RenderEnum.Name;
			// remove old layers
			foreach (TweakableTrigger tw in sm_twListRenderers) { 
				TweakbleManager.RemoveTweakable(tw);
			}
			sm_twListRenderers.Clear();
			// add the ones found
			Renderer[] objects = GameObject.FindObjectsOfType<Renderer>();
			foreach(Renderer obj in objects) {
				// Truncates to the prefix length, e.g. "EnemyTankTurret" with 8 gives "EnemyTan".
				// The toggle pass matches with StartsWith, so every object sharing that prefix
				// flips.
				string n = (obj.gameObject.name).Substring(0,Mathf.Min(obj.gameObject.name.Length,
					                                                   sm_twGatherRenderersSubString.Value));
				sm_twListRenderers.Add(new TweakableTrigger("Render." + n));
			}
		}
		if (sm_twGatherRenderersByShader.Value) {
			sm_renderEnum = RenderEnum.Zhader;
			// remove old layers
			foreach (TweakableTrigger tw in sm_twListRenderers) {
				TweakbleManager.RemoveTweakable(tw);
			}
			sm_twListRenderers.Clear();
			
			Renderer[] objects = GameObject.FindObjectsOfType<Renderer>();
			foreach(Renderer obj in objects) {
				sm_twListRenderers.Add(new TweakableTrigger("Render." + obj.material.shader.name));
			}
		}

		// Toggles rather than sets enabled, so firing the same trigger twice restores the original
		// state. UI Images are matched by the same rule as Renderers.
		foreach (TweakableTrigger tw in sm_twListRenderers) { 
			if (tw.Value) {
				string n = tw.ShortName();
				if (n != null) {
					Renderer[] objects = GameObject.FindObjectsOfType<Renderer>();
					foreach(Renderer o in objects) {
						switch (sm_renderEnum) {
						case RenderEnum.Layer:
							if (LayerMask.LayerToName(o.gameObject.layer) == n) {
								o.enabled = !o.enabled;
							}
							break;
						case RenderEnum.Name:
							if (o.gameObject.name.StartsWith(n)) {
								o.enabled = !o.enabled;
							}
							break;
						case RenderEnum.Zhader:
							if (o.material.shader.name == n) {
								o.enabled = !o.enabled;
							}
							break;
						}
					};
					UnityEngine.UI.Image[] objectsUI = GameObject.FindObjectsOfType<UnityEngine.UI.Image>();
					foreach(UnityEngine.UI.Image o in objectsUI) {
						switch (sm_renderEnum) {
						case RenderEnum.Layer:
							if (LayerMask.LayerToName(o.gameObject.layer) == n) {
								o.enabled = !o.enabled;
							}
							break;
						case RenderEnum.Name:
							if (o.gameObject.name.StartsWith(n)) {
								o.enabled = !o.enabled;
							}
							break;
						case RenderEnum.Zhader:
							if (o.material.shader.name == n) {
								o.enabled = !o.enabled;
							}
							break;
						}
					};
				}
			}
		}

	}

	/// <summary>
	/// Scans every active GameObject for null component slots and counts objects, components and
	/// missing ones. For each missing slot it builds the hierarchy path by prefixing parent names,
	/// e.g. Root/Panel/Button.
	/// </summary>
	private void HorribleFindMissingScriptsHelper() {
		GameObject[] gos = (GameObject[]) FindObjectsOfType(typeof(GameObject));
		
		int go_count = 0;
		int components_count = 0;
		int missing_count = 0;

		// Iterate through all objects currently found
		foreach (GameObject go in gos) {
			go_count++;
			
			// Get all components on the object
			Component[] components = go.GetComponents<Component>();
			for (int i = 0; i < components.Length; i++) {
				components_count++;
				
				if (components[i] == null) {
					missing_count++;
					// There is missing component! show info
					string s = go.name;
					for (Transform t = go.transform; t.parent != null ; t = t.parent) 
					{
						s = t.parent.name + "/" + s;
					}
					
				}
			}
		}
	}


	/// <summary>
	/// Polls every 0.1 s until the local config read finishes, then parses.
	/// </summary>
	private IEnumerator ParseConfigs() {
		while (ConfigData.Inst.ReadLocalConfigDone() == false) {
			yield return new WaitForSeconds(0.1f);
		}

		GameGetGameConfigCommand.ParseConfigs();
	}

	/// <summary>
	/// Spaces become underscores, e.g. "NVIDIA SHIELD Tablet" becomes "NVIDIA_SHIELD_Tablet"; this
	/// form keys the device perf lookups.
	/// </summary>
	public static string GetDeviceModel()
	{
		var deviceModel = SystemInfo.deviceModel;
		deviceModel =  deviceModel.Replace(" ", "_");
		return deviceModel;
	}

	/// <summary>
	/// Unity passes true on pause and false on resume; the time and state are recorded at the end
	/// in both cases.
	/// </summary>
	public void OnApplicationPause(bool pauseStatus) {
		DateTime dtpNow = DateTime.Now;
		bool bResetGame = false;

		// pausing
		if (pauseStatus == false) { // unpausing
			if (m_applicationPaused == true) { // previous state was pause =>do UnPause work
				// No reset while combat is paused by the player, however long the absence.
				bool pause = SingletonMono<CombatUIController>.Created && SingletonMono<CombatUIController>.Instance.Paused;
				if (pause == false) {
					double delta = dtpNow.Subtract(m_dtPauseTime).TotalSeconds;
					if (delta > PauseTimeout) {
						m_applicationUnpaused = true;
		                PreviousTutorialsLoaded = false;
						SingletonMonoPersistent<AudioController>.Instance.StopAll();
						Time.timeScale = 1.0f;
						bResetGame = true;
						// Reloads through the reset scene; bResetGame then skips the UI refresh
						// below.
						Application.LoadLevel(Scenes.ResetConnection.ToString());
					}
				}
			}
		} else { // pausing
			// On pause, pauses a running combat unless it is in its initial pause mode.
			if ( (m_applicationPaused == false) && 
			    		SingletonMono<CombatUIController>.Created && 
			    		(SingletonMono<CombatUIController>.Instance.Paused == false) &&
			    		(SingletonMono<CombatUIController>.Instance.InitialPauseMode == false) ) {
					SingletonMono<CombatUIController>.Instance.PauseClicked();
			}
		}

		// UpdateUI - after a while
		if (bResetGame == false && pauseStatus == false) {
			// After a short absence, the map inventory and combat vehicle images are refreshed,
			// only where those singletons exist.
			if (SingletonMono<MapMain>.Created && SingletonMono<UIMap>.Created) {
				SingletonMono<UIMap>.Instance.NotifyUpdateInvetoryAfterPause();
			}
			
			if (SingletonMono<CombatVehiclePanelManager>.Created) {
				SingletonMono<CombatVehiclePanelManager>.Instance.UpdateVehicleImagesAfterPause();			
			}
		}

		m_dtPauseTime = dtpNow;
		m_applicationPaused = pauseStatus;
	}

	/// <summary>
	/// The first warning is only counted and logged; from the second on, unused assets are unloaded
	/// and a GC is forced before logging.
	/// </summary>
	public void ReceivedMemoryWarning(string message) {
		if (m_memoryWarningCount > 0) {
			// deallocate libraries/assets/etc
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}

		m_memoryWarningCount++;

		if (m_memoryWarningCount > 0) {
			Debug.LogError(SystemInfo.deviceModel + " " + SystemInfo.deviceName + " " + SystemInfo.deviceUniqueIdentifier + 
				" :: applicationDidReceiveMemoryWarning [" + m_memoryWarningCount.ToString() + "]", null);
		}
	}

	/// <summary>
	/// Int32.Parse throws on text that is not an integer.
	/// </summary>
	public void didReceiveNotificationCount(string count) {
		m_helpshiftNotifications = Int32.Parse(count);
	}

	/// <summary>
	/// Marks help closed and re-reads the count from the SDK.
	/// </summary>
	public void helpshiftSessionEnded() {
		m_helpshiftShowing = false;
		m_helpshiftNotifications = m_help.getNotificationCount(false);
	}

	/// <summary>
	/// Opens a conversation when unread notifications exist, otherwise the FAQs.
	/// </summary>
	public void ShowHelpshift() {
		if (m_help != null) {
			Dictionary<string, System.Object> config = new Dictionary<string, System.Object> ();
			m_helpshiftShowing = true;
			if (m_helpshiftNotifications > 0) {
				m_help.showConversation(config);
			} else {
				m_help.showFAQs(config);
			}
		}
	}

	/// <summary>
	/// The argument is ignored; the call just attaches a fixed tag list.
	/// </summary>
	public void updateMetaData(string nothing) {
		if (m_help != null) {
			Dictionary<string, System.Object> config = new Dictionary<string, System.Object> ();

			var tags = new string[] { "winterstate" };
			config.Add("hs-tags", tags);

			m_help.updateMetaData(config);
		}
	}

	/// <summary>
	/// Stays Invalid until a gather trigger first fires; the toggle switches match no case then.
	/// </summary>
	private enum RenderEnum {
		Invalid = -1,
		Name = 0,
		Layer = 1,
		Zhader = 2,
	}
}
