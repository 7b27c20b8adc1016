using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/** \brief App Behaviour to start the game.
 *
 * Holds a gui to start the different dev and production configs. Sets up the
 * application singleton to do that.
 * Also serializes the level to start in the editor AppStart scene.
 */

public class AppStartMain : SingletonMono<AppStartMain>, UIShowHideChildrenLayerIfc {

	/// <summary>
	/// Copied to GameApplication in Start.
	/// </summary>
	[SerializeField] private int	m_combatSetupNumber = 0;
	[SerializeField] private bool	m_tutorialInEditor;
    [SerializeField] private Text m_hintText;

    [SerializeField] private GameObject[] m_appStartScenePre;
    [SerializeField] private GameObject[] m_appStartScenePost;
    [SerializeField] private Image m_progressBar;
    [SerializeField] private Text m_progressText;

	/// <summary>
	/// Layer names passed to UIShowHideChildren. "buttons" is added only when the server mode is
	/// Invalid, and every server handler empties the set again.
	/// </summary>
	private HashSet<string> m_layers = new HashSet<string>();
		
	// layers -------------------------------------------

	///\brief Holds the buttons layer that should be disabled when the build mode is not set
	///
	/// If the buttons were disabled in editor, we use the config.json build mode.
	/// This means, the network buttons are hidden/made inactive when not using the string token.
    public HashSet<string> Layers { get { return m_layers; } }
	static readonly string Buttons = "buttons";

	private void Awake() {
		base.Awake();

        DebugUtils.DevAssert(m_hintText != null, "m_hintText null");
        DebugUtils.DevAssert(m_progressBar != null, "m_progressBar null");
        DebugUtils.DevAssert(m_progressText != null, "m_progressText null");
	}

	// start -------------------------------------------
	
	///\brief Sets the game application instance values from serialized and prepared public properties
    ///
    /// Sets the application instance to the current combat setup number, and to the start in combat
    /// and init tutorial flag. Starts the server config.json loading.
	protected void Start() {
		
        // Without a GameApplication instance Start does nothing, so the layers, hint and progress
        // stay as they are.
        if (!SingletonMonoPersistent<GameApplication>.Created) return;
	
		m_layers.Clear();
		SingletonMonoPersistent<GameApplication>.Instance.TutorialInEditor = true;
        SingletonMonoPersistent<GameApplication>.Instance.CombatSetupNumber = m_combatSetupNumber;

		// Shortcut dev menu if unpausing
		bool shortcutDevMenu = false;
		// The unpause flag is consumed here, so only the first Start after an unpause forces the
		// server selection again.
		if (SingletonMonoPersistent<GameApplication>.Instance.ApplicationUnpaused) {
			SingletonMonoPersistent<GameApplication>.Instance.ApplicationUnpaused = false;
			shortcutDevMenu = true;
		}

        // Vip and Beta builds override any server mode before the switch below picks a handler.
        if (SingletonMonoPersistent<GameApplication>.Instance.BuildMode == BuildMode.Vip) {
            SingletonMonoPersistent<GameApplication>.Instance.ServerMode = ServerMode.VipServer;
        }
        if (SingletonMonoPersistent<GameApplication>.Instance.BuildMode == BuildMode.Beta) {
            SingletonMonoPersistent<GameApplication>.Instance.ServerMode = ServerMode.BetaProdServer;
        }

        // cehck if we don't have config data loaded already
        if (!ConfigManager.Instance.IsLoaded || shortcutDevMenu) {
            // Runs only when config is not loaded yet or after an unpause. Otherwise the loaded
            // config is kept. Modes not listed leave the layers empty.
            switch (SingletonMonoPersistent<GameApplication>.Instance.ServerMode) {
                case ServerMode.Invalid: m_layers.Add (Buttons); break;
                case ServerMode.SpreadSheet:     SpreadsheetClicked();     break;
                case ServerMode.LocalServer:     LocalServerClicked();     break;
                case ServerMode.DevServer:       DevServerClicked();       break;
                case ServerMode.VipServer:       VipServerClicked();       break;
                case ServerMode.BetaProdServer:  BetaServerFakeClicked();  break;
            }
        }
        // Both sizes at 0 hide the progress text.
        SetLoadProgress(0f, 0, 0);
        ShowHint();
		UIShowHideChildren.ShowHideChildren( this );
	}

    private void ShowHint() {
        int remoteHintNum;
        // Random.Range with int arguments excludes the maximum, hence the +1 so the last hint can
        // be picked. A negative index means there are no remote hints, and the local ones are
        // used.
        remoteHintNum = LS.LastValidKeyIndex("tr.hint_");
        if (remoteHintNum >= 0) {
            m_hintText.text = LS.Get("tr.hint_" + UnityEngine.Random.Range(0, remoteHintNum + 1));
        } else {
            string tip = LS.GetLocalHint("tr.hint_" + UnityEngine.Random.Range(0, LS.LastValidLocalKeyIndex("tr.hint_") + 1));
            m_hintText.text = tip;
        }
    }

	// SpreadsheetClicked -------------------------------------------
	
	///\brief Sets the server mode to spreadsheet and starts loading the config from there.
	///
	/// Configures the Application singleton. Updates the combat tutorial button functions depending
	/// on combat tutorial flag. Hides the button layer. Triggers initial config loading.
	public void SpreadsheetClicked() {
        // Reset runs first, so the mode and scene set after it are the ones that remain.
        SingletonMonoPersistent<GameApplication>.Instance.Reset();
		SingletonMonoPersistent<GameApplication>.Instance.ServerMode = ServerMode.SpreadSheet;
		// Spreadsheet mode goes straight to combat. The server modes start on the map.
		GameApplication.LevelToLoad = Scenes.Combat;
        ShowHint();
        
		// load
        SingletonMono<SpreadsheetConnector>.Instance.LoadCombatSheets();
        
        
		// Emptying the layers after loading starts removes the "buttons" layer.
		m_layers.Clear();
		UIShowHideChildren.ShowHideChildren( this );
	}
	
	// LocalServerClicked -------------------------------------------
	
	///\brief Sets the server mode and to go to the map when a local game server is in use.
	///
	/// Works like SpreadsheetClicked, but the app starts on the map, and configures a client for
	/// a local game server.
	public void LocalServerClicked() {
        SingletonMonoPersistent<GameApplication>.Instance.Reset();
		SingletonMonoPersistent<GameApplication>.Instance.ServerMode = ServerMode.LocalServer;
		GameApplication.LevelToLoad = Scenes.Map;
        ShowHint();

		// load
        SingletonMonoPersistent<GameHTTPClient>.Instance.SetupClient();

		m_layers.Clear();
		UIShowHideChildren.ShowHideChildren( this );
	}
	
	// DevServerClicked -------------------------------------------
	
	///\brief Sets the server mode and to go to the map when the dev server is in use.
	///
	/// Works like SpreadsheetClicked, but the app starts on the map, and configures a client for
	/// the REST game server in development mode.
	public void DevServerClicked() {
        SingletonMonoPersistent<GameApplication>.Instance.Reset();
		SingletonMonoPersistent<GameApplication>.Instance.ServerMode = ServerMode.DevServer;
		GameApplication.LevelToLoad = Scenes.Map;
        ShowHint();

		// load
        SingletonMonoPersistent<GameHTTPClient>.Instance.SetupClient();

		m_layers.Clear();
		UIShowHideChildren.ShowHideChildren( this );
	}

	
	// VipServerClicked -------------------------------------------
	
	///\brief Sets the server mode and to go to the map when the vip server is in use.
	///
	/// Works like SpreadsheetClicked, but the app starts on the map, and configures a client for
	/// the REST game server in vip mode. This is the mode used by the customer to test VIP levels.
	public void VipServerClicked() {
        SingletonMonoPersistent<GameApplication>.Instance.Reset();
		SingletonMonoPersistent<GameApplication>.Instance.ServerMode = ServerMode.VipServer;
		GameApplication.LevelToLoad = Scenes.Map;
        ShowHint();

		// load
        SingletonMonoPersistent<GameHTTPClient>.Instance.SetupClient();

		m_layers.Clear();
		UIShowHideChildren.ShowHideChildren( this );
	}
    
    // BetaServerFakeClicked -------------------------------------------

    ///\brief Sets the server mode and to go to the map when the Beta Prod server is in use.
	///
	/// Works like SpreadsheetClicked, but the app starts on the map, and configures a client for
	/// the REST game server in Beta Prod mode. This is the mode used by the customer to test live cities
    public void BetaServerFakeClicked() {
        SingletonMonoPersistent<GameApplication>.Instance.Reset();
		SingletonMonoPersistent<GameApplication>.Instance.ServerMode = ServerMode.BetaProdServer;
		GameApplication.LevelToLoad = Scenes.Map;
        ShowHint();

		// load
        SingletonMonoPersistent<GameHTTPClient>.Instance.SetupClient();

		m_layers.Clear();
		UIShowHideChildren.ShowHideChildren( this );
	}

    public void DestroyAppStartPre() {
        foreach (GameObject o in m_appStartScenePre) {
            Destroy(o);
        }
    }
    public void DestroyAppStartPost() {
        foreach (GameObject o in m_appStartScenePost) {
            Destroy(o);
        }
    }
    /// <summary>
    /// Sizes are in bytes and shown in MB with one decimal, so 5242880 loaded gives "5.0". Only the
    /// bar is null-checked, so the text must be assigned.
    /// </summary>
    public void SetLoadProgress(float progress, long loaded, long tracked) {
        if (m_progressBar == null) return;
        m_progressBar.fillAmount = progress;
        m_progressText.enabled = (loaded != 0 || tracked != 0);
        m_progressText.text = string.Format("{0:n1}", loaded/1024f/1024f) + " / " + string.Format("{0:n1}", tracked/1024f/1024f) + " MBs";
    }

	/// <summary>
	/// Explicit interface member that hands UIShowHideChildren this component's game object.
	/// </summary>
	GameObject UIShowHideChildrenLayerIfc.gameObject { get { return gameObject; } }
}
