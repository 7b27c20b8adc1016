using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Boomlagoon.JSON;

// settings of this device, kept in PlayerPrefs
[Serializable]
public class StateSettings
{
	private string m_serverAddress = string.Empty;
	private string[] m_configSheetHash = new string[(int)ConfigData.ConfigSheet.NumSheets];
	private string m_cachedConfigVersion = string.Empty;
	private bool m_readingConfigs;
	private bool m_hackBattleStarted;
	private string m_userSelectedLanguage = string.Empty;
	private int m_androidPerfLevel = -1;
	private int m_androidUserPerfLevel = -1;
	[NonSerialized]
	private bool m_storeBusy;

	public string ServerAddress			{ get { return m_serverAddress; } set { m_serverAddress = value; } }
	public string[] ConfigSheetHash		{ get { return m_configSheetHash; } }
	public string CachedConfigVersion	{ get { return m_cachedConfigVersion; } set { m_cachedConfigVersion = value; } }
	public bool ReadingConfigs			{ get { return m_readingConfigs; } set { m_readingConfigs = value; } }
	public bool HackBattleStarted		{ get { return m_hackBattleStarted; } set { m_hackBattleStarted = value; } }
	public string UserSelectedLanguage	{ set { m_userSelectedLanguage = value; } }
	public string Language				{ get { return string.IsNullOrEmpty(m_userSelectedLanguage) ? Application.systemLanguage.ToString() : m_userSelectedLanguage; } }
	public int AndroidPerfLevel			{ get { return m_androidPerfLevel; } set { m_androidPerfLevel = value; } }
	public int AndroidUserPerfLevel		{ get { return m_androidUserPerfLevel; } set { m_androidUserPerfLevel = value; } }
	public bool StoreBusy				{ get { return m_storeBusy; } set { m_storeBusy = value; } }

	// forget the cached config sheets
	public void ResetSettings()
	{
		m_configSheetHash = new string[(int)ConfigData.ConfigSheet.NumSheets];
		m_cachedConfigVersion = string.Empty;
		m_readingConfigs = false;
	}
}

// what happens during one run of the app, not kept
public class StateSession
{
	private bool m_gameStarted;

	public bool GameStarted { get { return m_gameStarted; } }

	public void StartGame()
	{
		m_gameStarted = true;
	}
}

// the client's own memory of the player's progress, kept in PlayerPrefs
[Serializable]
public class StateMemento
{
	private string m_taskCompletedForMission;
	private int m_taskCompletedIndex = -1;
	private string m_battleId;
	private List<string> m_seenMissionUIDs = new List<string>();
	[NonSerialized]
	private StateSession m_session = new StateSession();

	public string TaskCompletedForMission	{ get { return m_taskCompletedForMission; } set { m_taskCompletedForMission = value; } }
	public int TaskCompletedIndex			{ get { return m_taskCompletedIndex; } set { m_taskCompletedIndex = value; } }
	public string BattleId					{ set { m_battleId = value; } }
	public List<string> SeenMissionUIDs		{ get { return m_seenMissionUIDs; } }
	public StateSession Session				{ get { return m_session; } }

	public void Reset()
	{
		m_taskCompletedForMission = null;
		m_taskCompletedIndex = -1;
		m_battleId = null;
		m_seenMissionUIDs.Clear();
	}

	// all of the current missions have been seen
	public void ClearSeenMissions()
	{
		m_seenMissionUIDs = StateData.Inst.Missions.ConvertAll(m => m.UID);
	}
}

public class StateEntries<T>
{
	public List<T> Entries { get; set; } = new List<T>();
}

public class StateManager
{
	const string UserIdKey = "userId";
	const string UserKeyKey = "userKey";
	const string InstallIdKey = "installId";

	StateSettings	m_settings = new StateSettings();
	StateMemento	m_memento = new StateMemento();
	StateData		m_stateData = new StateData();
	JsonDiff		m_jsonDiff = new JsonDiff();
	float			m_serverTSReceivedAt;
	List<string>	m_achievementsRequested = new List<string>();

	public StateSettings Settings							{ get { return m_settings; } }
	public StateMemento Memento								{ get { return m_memento; } }
	public StateData StateData								{ get { return m_stateData; } }
	public StateEntries<StateBattleResultsEntry> BattleResults { get; } = new StateEntries<StateBattleResultsEntry>();
	public StateEntries<StateLeaderboardEntry> Leaderboard	{ get; } = new StateEntries<StateLeaderboardEntry>();
	public StateEntries<StateMessage> Messages				{ get; } = new StateEntries<StateMessage>();
	public StateWeather Weather								{ get; set; } = new StateWeather();
	public StateMarket Market								{ get; } = new StateMarket();
	public string DeviceName								{ get; set; }

	private static StateManager sm_instance;

	public static StateManager Instance
	{
		get
		{
			if (sm_instance == null)
			{
				sm_instance = new StateManager();
			}
			return sm_instance;
		}
	}

	//-----------------------------------------------
	private StateManager()
	{
		Load(m_settings, "settings.");
		Load(m_memento, "memento.");
	}

	//-----------------------------------------------
	public static void HardReset()
	{
		sm_instance = new StateManager();
	}

	//-----------------------------------------------
	public void SaveSettings()
	{
		Save(m_settings, "settings.");
	}

	public void RequestSaveMemento(bool immediate = false)
	{
		Save(m_memento, "memento.");
	}

	//-----------------------------------------------
	public void GetOrCreateUserIdKey(out string userId, out string userKey)
	{
		if (!PlayerPrefs.HasKey(UserIdKey) || !PlayerPrefs.HasKey(UserKeyKey))
		{
			PlayerPrefs.SetString(UserIdKey, Guid.NewGuid().ToString("N"));
			PlayerPrefs.SetString(UserKeyKey, Guid.NewGuid().ToString("N"));
			PlayerPrefs.Save();
		}
		userId = PlayerPrefs.GetString(UserIdKey);
		userKey = PlayerPrefs.GetString(UserKeyKey);
	}

	public void ResetUserIdKey()
	{
		PlayerPrefs.DeleteKey(UserIdKey);
		PlayerPrefs.DeleteKey(UserKeyKey);
		PlayerPrefs.Save();
	}

	public string GetOrCreateInstallID()
	{
		if (!PlayerPrefs.HasKey(InstallIdKey))
		{
			PlayerPrefs.SetString(InstallIdKey, Guid.NewGuid().ToString("N"));
			PlayerPrefs.Save();
		}
		return PlayerPrefs.GetString(InstallIdKey);
	}

	//-----------------------------------------------
	// server time now: the server's time of its last answer plus what passed since
	public int GetServerTS()
	{
		return m_stateData.ServerTS + (int)(Time.realtimeSinceStartup - m_serverTSReceivedAt);
	}

	// patches the player's json with the server's delta and rebuilds the typed state from it
	public void ApplyJsonDelta(JSONObject jsonDelta)
	{
		m_jsonDiff.JSONObject.Add("tutorialState", m_stateData.TutorialState); // the tutorial state is set here and saved as set
		m_jsonDiff.Apply(jsonDelta);
		if (GameCommandQueue.Instance.HasCommands()) return; // the client's state holds what its unanswered commands did; the server's is read once it has answered them all
		object obj = null;
		SimpleObjectStream.ReadObject(ref obj, typeof(StateData), m_jsonDiff.JSONObject);
		m_stateData = (StateData)obj;
		m_serverTSReceivedAt = Time.realtimeSinceStartup;
	}

	// collects each achievement whose counter (a number in the player's state) reached its amount
	public void RequestCompleteAchievements()
	{
		foreach (ConfigAchievement achievement in ConfigData.Inst.Achievements.Values)
		{
			List<string> collected = m_stateData.CollectedAchievements;
			if (collected.Contains(achievement.ID) || m_achievementsRequested.Contains(achievement.ID) ||
				(!string.IsNullOrEmpty(achievement.AchievementRequired) && !collected.Contains(achievement.AchievementRequired)))
			{
				continue;
			}
			JSONValue counter = m_jsonDiff.JSONObject.GetValue(achievement.Counter ?? string.Empty);
			if (counter != null && counter.Type == JSONValueType.Number && counter.Number >= achievement.Amount &&
				GameCollectAchievementRewardCommand.DoIt(achievement.ID))
			{
				m_achievementsRequested.Add(achievement.ID);
			}
		}
	}

	//-----------------------------------------------
	// each kept field is one PlayerPrefs string, lists joined by new lines
	static void Save(object obj, string prefix)
	{
		foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
		{
			if (field.IsNotSerialized) continue;
			object val = field.GetValue(obj);
			PlayerPrefs.SetString(prefix + field.Name, val is IEnumerable && !(val is string) ? string.Join("\n", (IEnumerable<string>)val) : Convert.ToString(val));
		}
		PlayerPrefs.Save();
	}

	static void Load(object obj, string prefix)
	{
		foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
		{
			if (field.IsNotSerialized || !PlayerPrefs.HasKey(prefix + field.Name)) continue;
			string val = PlayerPrefs.GetString(prefix + field.Name);
			if (field.FieldType == typeof(string[]))
				field.SetValue(obj, val.Split('\n'));
			else if (field.FieldType == typeof(List<string>))
				field.SetValue(obj, new List<string>(val.Length == 0 ? new string[0] : val.Split('\n')));
			else
				field.SetValue(obj, Convert.ChangeType(val, field.FieldType));
		}
	}
}
