using System;
using System.Collections;
using System.Text;
using UnityEngine;
using Boomlagoon.JSON;


public enum ServerType
{
	INVALID,
	DEV,
	VIP,
	BETA,
	PROD
};


public enum ClientState
{
	Invalid,
	Idle,
	Pending,
	Failed,
	Error,
	UpdateBuild,
	FailedSetup
};

public enum SetupState
{
	ReGetServerAddress,
	Authenticate,
	SetupGame,
	Done
}

public class GameHTTPClient : SingletonMonoPersistent<GameHTTPClient>
{
	private ServerType m_serverType = ServerType.INVALID;
	public  static readonly string UrlLocalServer = "http://localhost:9000/gameapi";
	public static readonly string UrlOperator     = "https://operator.example/winterstate.json?ts=" + string.Format("{0:yyMMddHHmmss}", DateTime.UtcNow);

	private string    m_currentSession;
	private string    m_urlServer;
	private string    m_urlAppStore   = "http://www.itunes.com/winterstate";

	private string 	  m_debugLastCommand = string.Empty;

	private ClientState m_clientState = ClientState.Idle;

	private string m_playerUid = "not set";

	private SetupState m_setupState = SetupState.Authenticate;
	private int m_serverSeq;

	private bool m_postStartInitDone = false;

	public ClientState ClientState { get { return m_clientState; } }
	public string      CurrentSession  { get { return m_currentSession; } }


	public string      PlayerUID       
	{ 
		get { return m_playerUid; }
		set { m_playerUid = value; }
	}


	public string      UrlServer       { get { return m_urlServer; } }
	public string      UrlAppStore     { get { return m_urlAppStore; } }

	public SetupState  SetupState      { get { return m_setupState; } }
	public ServerType  ServerType      
	{ 	get 
		{ 
			DebugUtils.DevAssert(m_serverType != ServerType.INVALID, "server type invalid, setup is not correct");
			return m_serverType; 
		} 
	}

	public bool        HasServerType   { get { return m_serverType != ServerType.INVALID; } }


	public int         ServerSeq { get { return m_serverSeq; } }

	public string 	DebugLastCommand { get { return m_debugLastCommand; } }

	protected void Start() 
	{
	}


	public void Reset()
	{
		m_setupState = SetupState.Authenticate;
		m_clientState = ClientState.Idle;
	}

	protected void Update()
	{
	}

	public void  SetupClient()
	{
		StartCoroutine(CoroutineSetupClient());
	}

	protected IEnumerator CoroutineSetupClient()
	{
		int numRetries = 3;
		GameGetGameConfigCommand.StartReadingConfigs();
		ConfigData.Inst.ReadLocalConfig();

		AnalyticsHub.LogBeginProfile(AnalyticsHub.ProfileEnum.SetupClient);

		m_clientState = ClientState.Pending;

		if (SingletonMonoPersistent<GameApplication>.Instance.ServerMode == ServerMode.LocalServer)
		{
			m_urlServer = UrlLocalServer;
			m_serverType = ServerType.DEV;
		}
		else
		{
			while (numRetries > 0)
			{
				yield return StartCoroutine(CoroutineGetServerAddress());
				if (m_clientState == ClientState.FailedSetup)
				{
					if (--numRetries == 0)
					{
						Application.LoadLevel(Scenes.NoNetwork.ToString());
						yield break;
					}
				}
				else
				{
					break;
				}
			}
		}

		AnalyticsHub.Initialize();

		string userId;
		string userKey;
		StateManager.Instance.GetOrCreateUserIdKey(out userId, out userKey);

		while (m_setupState != SetupState.Done)
		{
			switch (m_setupState)
			{
				case SetupState.ReGetServerAddress:
					StateManager.Instance.Settings.ServerAddress = string.Empty;
					yield return StartCoroutine(CoroutineGetServerAddress());

					if (m_clientState == ClientState.FailedSetup)
					{
						if (numRetries-- == 0)
						{
							Application.LoadLevel(Scenes.NoNetwork.ToString());
							yield break;
						}
					}
					else
					{
						m_setupState = SetupState.Authenticate;
					}
					break;
				
				case SetupState.Authenticate:
					yield return StartCoroutine(CoroutineAuthenticate());

					if (m_clientState == ClientState.FailedSetup)
					{
						if (numRetries-- > 0 && SingletonMonoPersistent<GameApplication>.Instance.ServerMode != ServerMode.LocalServer)
						{
							m_setupState = SetupState.ReGetServerAddress;
						}
						else
						{
							Application.LoadLevel(Scenes.NoNetwork.ToString());
							yield break;
						}
					}
					else
					if (m_clientState == ClientState.UpdateBuild)
					{
						Application.LoadLevel(Scenes.NewBuild.ToString());
						yield break;
					}
					else
					{
						AnalyticsHub.LogSession();
						m_setupState = SetupState.SetupGame;
					}
					break;

				case SetupState.SetupGame:
					GameGetGameConfigCommand.DoIt();
					GameGetStreetMapCommand.DoIt();
					GameGetWeatherCommand.DoIt();
					if (StateManager.Instance.Settings.HackBattleStarted)
					{
						CombatMain.CombatResult result = new CombatMain.CombatResult();
						result.retreat = true;
						GameFinishBattleCommand.DoIt(result, new System.Collections.Generic.List<string>(), 0, 0);
					}
					StateManager.Instance.DeviceName = SystemInfo.deviceName;

					while (!GameCommandQueue.Instance.Empty)
						yield return null;
					
					m_setupState = SetupState.Done;
					break;
				
				default:
					yield break;
			}
		}

		{
			m_clientState = ClientState.Idle;
			StateManager.Instance.SaveSettings();
		}

		AnalyticsHub.LogEndProfile(AnalyticsHub.ProfileEnum.SetupClient);
		yield break;
	}

	public void PostStartInit()
	{
		if (!m_postStartInitDone)
		{
			GameGetAssetBundlesCommand.DoIt();
			GameGetDeveloperMagicCommand.DoIt();
			GameGetBattleResultsCommand.DoIt();
			GameGetLeaderboardCommand.DoIt();
			GameGetMessagesCommand.DoIt();
			GameGetFullMarketInfoCommand.DoIt();
			m_postStartInitDone = true;
		}
	}

	protected IEnumerator CoroutineGetServerAddress()
	{
		UIMapEvents.NotifyClientMessage(LS.TryLocalize("get address..."));

		m_clientState = ClientState.Pending;
		m_debugLastCommand = UrlOperator;

		string wwwText = StateManager.Instance.Settings.ServerAddress;
		string wwwError = string.Empty;
		if (string.IsNullOrEmpty(wwwText))
		{
			WWW www = new WWW(UrlOperator);

			// Wait until done
			yield return www;

			if (www.error != null) 
			{
				UIMapEvents.NotifyClientMessage(LS.TryLocalize(www.error));
				Debug.LogError("Error getting address: \n" + www.error);
				AnalyticsHub.LogNetwork("GetAddressError");
				m_clientState = ClientState.FailedSetup;

				yield break;
			}

			// Store cached string for retries, escaping for json
			StateManager.Instance.Settings.ServerAddress = www.text.Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\t", "\\t");

			wwwText = www.text; 
			wwwError = www.error;

			AnalyticsHub.LogNetwork("GetAddressOk");
		}
		else
		{
			// Restore cached string from previous attempt, unescaping
			wwwText = wwwText.Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\t", "\t");
		}

		JSONObject root = JSONObject.Parse(wwwText);
		DebugUtils.Assert (root != null
			, "GetServerAddress, expected JSON, got this:\n" + wwwText + "\n" + wwwError);
		if (root == null)
		{
			StateManager.Instance.Settings.ServerAddress = string.Empty;
			m_clientState = ClientState.FailedSetup;
			yield break;
		}

		DebugUtils.Assert(root.ContainsKey("winterstate"), "can't find product");
		JSONObject winterObj = root.GetObject("winterstate");

		DebugUtils.Assert(winterObj.ContainsKey("newestClientBuildNumberForPROD"), "can't find build nr");
		int prodVersion = (int)winterObj.GetNumber("newestClientBuildNumberForPROD");

		switch (SingletonMonoPersistent<GameApplication>.Instance.ServerMode)
		{
			case ServerMode.DevServer:    m_serverType = ServerType.DEV; break;
			case ServerMode.VipServer:    m_serverType = ServerType.VIP; break;
			case ServerMode.BetaProdServer: m_serverType = ServerType.BETA; break;
			default:                      m_serverType = ServerType.DEV; break;
		}

		if (m_serverType == ServerType.BETA && BuildNumber.Number <= prodVersion)
		{
			m_serverType = ServerType.PROD;
		}

		DebugUtils.Assert(winterObj.ContainsKey(m_serverType.ToString()), "server for " + m_serverType + " not found");
		JSONObject serverObj = winterObj.GetObject(m_serverType.ToString());

		DebugUtils.Assert(serverObj.ContainsKey("gameapi"), "gameapi not found");
		JSONArray apisArr = serverObj.GetArray("gameapi");
		m_urlServer = apisArr[0].Str;

		m_clientState = ClientState.Idle;
		if (m_clientState != ClientState.Idle)
		{
			UIMapEvents.NotifyClientMessage(LS.TryLocalize("Register failed"));
			m_clientState = ClientState.FailedSetup;
		}
		UIMapEvents.NotifyClientMessage(LS.TryLocalize("Server ok."));
	}

	protected IEnumerator CoroutineAuthenticate()
	{
		UIMapEvents.NotifyClientMessage(LS.TryLocalize("Authenticate..."));

		string userId;
		string userKey;
		StateManager.Instance.GetOrCreateUserIdKey(out userId, out userKey);

		string installId = StateManager.Instance.GetOrCreateInstallID();

		string platform = "";
#if UNITY_ANDROID
		platform = "\"platform\": \"android\", ";
#elif UNITY_IOS
        platform = "\"platform\": \"ios\", ";
#endif

		string strAuthenticate = 
			"{ \"cmds\": [ " +
			"{ \"seq\": " + GameCommandQueue.Instance.IncSeq + ", \"cmd\": \"authenticate\", \"keyID\": \"" + userId + "\", \"secret\": \"" + userKey + "\", " + platform + "\"deviceID\": \"" + installId + "\", \"buildType\": \"" + ServerType + "\", \"buildNumber\": " + BuildNumber.Number + ", \"extraInfo\": \"{\\\"truth\\\" : \\\"meerkats will rule the world\\\"}\"} " +
			"] }";

		byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(strAuthenticate);
		
		m_debugLastCommand = strAuthenticate;

		m_clientState = ClientState.Pending;

		WWW www = new WWW(m_urlServer, byteArray);

		// Wait until done
		yield return www;

		if (www.error != null) 
		{
			UIMapEvents.NotifyClientMessage(LS.TryLocalize(www.error));
			AnalyticsHub.LogNetwork("AuthenticateError");
			m_clientState = ClientState.FailedSetup;
		}
		else
		{
			AnalyticsHub.LogNetwork("AuthenticateOk");

			JSONObject jsonObject = JSONObject.Parse(www.text);

			JSONArray jsonResponses = jsonObject != null ? jsonObject.GetArray("cmdResults") : null;
			if (jsonResponses != null)
			{
				var jsonEnum = jsonResponses.GetEnumerator();
				while (jsonEnum.MoveNext())
				{
					JSONValue      json = jsonEnum.Current as JSONValue;
					if (json.Obj == null)
						continue;
					
					ParseAuthenticate(json.Obj);
				}
			}

			if (m_clientState != ClientState.Idle && m_clientState != ClientState.UpdateBuild)
			{
				UIMapEvents.NotifyClientMessage(LS.TryLocalize("Authenticate failed"));
				m_clientState = ClientState.FailedSetup;
			}
			UIMapEvents.NotifyClientMessage(LS.TryLocalize("Server ok."));
		}
	}

	// Fire off what ever commands are in the queue
	public bool SendCommands(string commands)
	{
		if (m_clientState != ClientState.Idle) 
			return false;

		StartCoroutine(CoroutineCommands(commands));
		return true;
	}

	protected IEnumerator CoroutineCommands(string commands)
	{
		if (m_urlServer == null)
		{
			UIMapEvents.NotifyClientMessage(LS.TryLocalize("No server"));
			Debug.LogWarning("no server, bluntly continuing for now");
			yield break;
		}

		if (GameCommandQueue.sm_twLogResponse.Value)
		{
		}

		UIMapEvents.NotifyClientMessage(LS.TryLocalize("Calling..."));

		byte[] byteArray = Encoding.UTF8.GetBytes(commands);
		
		m_debugLastCommand = commands;

		AnalyticsHub.LogBeginProfile(AnalyticsHub.ProfileEnum.NetworkLatency);
		m_clientState = ClientState.Pending;
		WWW www = new WWW(m_urlServer, byteArray);

		// Wait until done
		yield return www;

		AnalyticsHub.LogEndProfile(AnalyticsHub.ProfileEnum.NetworkLatency, 29f);

		if (www.error != null) 
		{
			UIMapEvents.NotifyClientMessage(LS.TryLocalize(www.error));
			m_clientState = ClientState.Failed;
		}
		else
		{
			if (GameCommandQueue.sm_twLogResponse.Value)
			{
			}

			if (!GameCommandQueue.Instance.OnCommandResponse(www.text))
			{
				UIMapEvents.NotifyClientMessage("ERROR: " + commands);
				m_clientState = ClientState.Failed;
			}
			else
			{
				UIMapEvents.NotifyClientMessage("OK: " + commands);
				
				m_clientState = ClientState.Idle;
			}
		}
	}

	private void ParseAuthenticate(JSONObject jobj)
	{
		m_clientState = ClientState.FailedSetup;

		if (jobj.ContainsKey("seq"))
			m_serverSeq = (int)jobj.GetNumber("seq");

		if (jobj.ContainsKey("err"))
		{
			//force update
			if (jobj.ContainsKey("debug"))
			{
				JSONObject debugObj = jobj.GetObject("debug");
				if (debugObj != null)
				{
					if (debugObj.ContainsKey("updateUrl"))
					{
						string urlAppStore = debugObj.GetString("updateUrl");
						m_urlAppStore = urlAppStore;
						m_clientState = ClientState.UpdateBuild;
					}
				}
			}
		}
		else
		{
			if (jobj.ContainsKey("playerUid"))
			{
				m_playerUid = jobj.GetString("playerUid");
				Pasteboard.SetPasteboardString(m_playerUid);
			}

			if (jobj.ContainsKey("playerStateDelta"))
			{
				JSONObject deltaObj = jobj.GetObject("playerStateDelta");
				StateManager.Instance.ApplyJsonDelta(deltaObj);
			}

			if (jobj.ContainsKey("cmdResponse"))
			{
				string cmdResponse = jobj.GetString("cmdResponse");
				if (cmdResponse == "authenticate")
				{
					if (jobj.ContainsKey("session"))
					{
						m_currentSession = jobj.GetString("session");
						m_clientState = ClientState.Idle;
					}
				}
			}
		}
	}
}
