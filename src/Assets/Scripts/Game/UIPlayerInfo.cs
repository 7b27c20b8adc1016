/*
 * Drives the player info screen with three tabs: player stats, a leaderboard and a battle log.
 * Each tab is shown by putting one layer name into Layers and calling UIShowHideChildren. While
 * enabled, the screen listens for leaderboard and battle-result updates. A leaderboard refresh
 * only sorts a copy and sets a flag, and Update builds the rows in a later frame. Update also
 * lights the unread-battles badge, handles the back key and shows the Google Play buttons on the
 * leaderboard tab. Closing after the battle log was opened marks every listed result as seen and
 * requests the results again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIPlayerInfo : MonoBehaviour,  UIShowHideChildrenLayerIfc
{
	public enum CurrentTab
	{
		PlayerInfo,
		Leaderboard,
		BattleLog,
	}

	[SerializeField] private Text m_playerName;
	[SerializeField] private Text m_levelText;
	[SerializeField] private Text m_xpAmount;
	[SerializeField] private Text m_fameAmount;
	
	[SerializeField] private GameObject m_leaderboardContent;
	[SerializeField] private GameObject m_prefabLeaderboardEntry;
	[SerializeField] private GameObject m_leaderboardLoading;
	
	[SerializeField] private GameObject m_battleLogContent;
	[SerializeField] private GameObject m_prefabBattleLogEntry;
	[SerializeField] private GameObject m_battleLogNotification;
	[SerializeField] private Text m_battleLogText;
	
	[SerializeField] private GameObject m_gpSignInButton;
	[SerializeField] private GameObject m_gpLeaderboardButton;
	
	/// <summary>
	/// Set when the battle log tab is opened; makes CloseClicked mark results as seen.
	/// </summary>
	private bool m_battleLogSeen = false;
	/// <summary>
	/// Leaderboard build state: -1 means idle, -2 means just refreshed, and 0 or more means Update
	/// builds rows starting at that index.
	/// </summary>
	private int m_leaderboardIndex = -1;
	
	private HashSet<string> m_layers = new HashSet<string>();
	public HashSet<string> Layers { get { return m_layers; } }
	/// <summary>
	/// Sorted copy of the server leaderboard; the rows built in Update index into it.
	/// </summary>
	private List<StateLeaderboardEntry> m_leaderboard;

	private CurrentTab m_currentTab = CurrentTab.PlayerInfo;
	
	protected void Awake()
	{
		DebugUtils.Assert(m_playerName != null, "m_playerName");
		DebugUtils.Assert(m_xpAmount != null, "m_xpAmount");
		DebugUtils.Assert(m_fameAmount != null, "m_fameAmount");
		DebugUtils.Assert(m_leaderboardContent != null, "m_leaderboardContent");
		DebugUtils.Assert(m_prefabLeaderboardEntry != null, "m_leaderboardEntry");
		DebugUtils.Assert(m_leaderboardLoading != null, "m_leaderboardLoading");
		DebugUtils.Assert(m_battleLogContent != null, "m_battleLogContent");
		DebugUtils.Assert(m_prefabBattleLogEntry != null, "m_battleLogEntry");
		DebugUtils.Assert(m_battleLogNotification != null, "m_battleLogNotification");
		DebugUtils.Assert(m_battleLogText != null, "m_battleLogText");
		DebugUtils.Assert(m_gpSignInButton != null, "m_gpSignInButton");
		DebugUtils.Assert(m_gpLeaderboardButton != null, "m_gpLeaderboardButton");
		// The badge starts hidden; Update turns it on when any battle result is unseen.
		m_battleLogNotification.SetActive(false);
	}

	protected void OnEnable()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}
			
		m_layers.Clear();

		// Subscribed before the layout check, so the handlers are attached whenever the object is
		// enabled. OnDisable can remove them with new delegate instances because delegates compare
		// equal by target and method.
		UIMapEvents.OnUpdateLeaderboard += new UIMapEvents.UpdateLeaderboardDelegate(RefreshLeaderboard);
		UIMapEvents.OnUpdateBattleResults += new UIMapEvents.UpdateBattleResultsDelegate(RefreshBattleResults);

		// Under any other layout, enabling only attaches the events; the tab reset, the stats and
		// the leaderboard request happen only when "playerInfo" is the current layout.
		if (!UIShowHide.CurrentLayout.Equals("playerInfo"))
		{
			return;
		}
		
		// get latest leaderboard
		GameGetLeaderboardCommand.DoIt();
		
		InitInfo();
		m_battleLogSeen = false;
		m_currentTab = CurrentTab.PlayerInfo;
		
		m_layers.Add("playerInfo");
		UIShowHideChildren.ShowHideChildren(this);
		// The Google Play buttons start hidden; Update decides them every frame from the current
		// tab.
		m_gpSignInButton.SetActive(false);
		m_gpLeaderboardButton.SetActive(false);
	}
	
	protected void OnDisable()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}
		
		UIMapEvents.OnUpdateLeaderboard -= new UIMapEvents.UpdateLeaderboardDelegate(RefreshLeaderboard);
		UIMapEvents.OnUpdateBattleResults -= new UIMapEvents.UpdateBattleResultsDelegate(RefreshBattleResults);
	}
	public void CloseClicked()
	{
		SingletonMono<MapMain>.Instance.ClickSound();
		UIShowHide.AuxChangeLayout("back");

		// Only after the battle log tab was opened: every listed result UID is sent as seen
		// (skipped when the list is empty), then the results are requested again.
		if (m_battleLogSeen)
		{
			List<string> battleResults = new List<string>();
			if (StateManager.Instance.BattleResults.Entries != null)
			{
				for (int i = 0; i < StateManager.Instance.BattleResults.Entries.Count; i++)
				{
					battleResults.Add(StateManager.Instance.BattleResults.Entries[i].UID);
				}
			}
			if (battleResults.Count > 0)
			{
				GameMarkBattleResultsSeen.DoIt(battleResults);
			}
			GameGetBattleResultsCommand.DoIt();
		}
	}
	
	public void InfoTabClicked()
	{
		m_currentTab = CurrentTab.PlayerInfo;
		SingletonMono<MapMain>.Instance.ClickSound();
		
		m_layers.Clear();
		m_layers.Add("playerInfo");
		
		UIShowHideChildren.ShowHideChildren(this);
	}
	
	public void LeaderboardTabClicked()
	{
		m_currentTab = CurrentTab.Leaderboard;
		SingletonMono<MapMain>.Instance.ClickSound();
		
		m_layers.Clear();
		
		// The loading indicator stays on until Update has built the rows and turns it off.
		m_leaderboardLoading.SetActive(true);
		// RefreshLeaderboard destroys the old rows right away; the new ones appear in a later
		// frame.
		RefreshLeaderboard();
		
		m_layers.Add("leaderboard");
		UIShowHideChildren.ShowHideChildren(this);
	}
	
	public void BattleLogTabClicked()
	{
		m_currentTab = CurrentTab.PlayerInfo;
		SingletonMono<MapMain>.Instance.ClickSound();
		
		m_layers.Clear();
		m_layers.Add("battleLog");
		
		// RefreshBattleResults may add "battleLogText" to the layers, so it has to run before
		// ShowHideChildren.
		RefreshBattleResults();
		m_battleLogSeen = true;
		
		UIShowHideChildren.ShowHideChildren(this);
	}
	
	private void InitInfo()
	{
		// An empty or missing name displays as "Freelancer", as it does in the leaderboard and
		// battle log rows.
		if (string.IsNullOrEmpty(StateData.Inst.Name))
		{
			m_playerName.text = "Freelancer";
		}
		else
		{
			m_playerName.text = StateData.Inst.Name;
		}
		m_levelText.text = LS.Format("tr.ui.player_info_level_0", StateData.Inst.Level.ToString());
		m_fameAmount.text = StateData.Inst.Fame.ToString();
		
		// XP is shown relative to the current level: with level thresholds of 100 and 250 and 160
		// total XP, the text ends with "60 / 150".
		int levelXp = ConfigData.Inst.GetPlayerLevel(StateData.Inst.Level).XP;
		int nextLevelXp = ConfigData.Inst.GetPlayerLevel(StateData.Inst.Level + 1).XP;
		m_xpAmount.text = LS.Get("tr.ui.player_info_next_level") + " " + (StateData.Inst.XP - levelXp) + " / " + (nextLevelXp - levelXp);
	}
	
	protected void RefreshLeaderboard()
	{
		Utilities.DeleteAllChildObjects(m_leaderboardContent.transform);
		
		m_leaderboardIndex = -1;
		if (StateManager.Instance.Leaderboard.Entries != null)
		{
			// Sort the leaderboard first.
			m_leaderboard = new List<StateLeaderboardEntry>(StateManager.Instance.Leaderboard.Entries);
			// Sort order: higher fame first, with ties broken by higher level. If any Level or
			// Fame string is not an integer, the pair is ordered by comparing the Fame strings
			// themselves, descending.
			m_leaderboard.Sort((StateLeaderboardEntry e1, StateLeaderboardEntry e2) =>
				{
					int l1, l2, f1, f2;
					if (int.TryParse(e1.Level, out l1) && int.TryParse(e2.Level, out l2) &&
						int.TryParse(e1.Fame, out f1) && int.TryParse(e2.Fame, out f2))
					{
						if (f1 == f2)
						{
							return l2.CompareTo(l1);
						}
						return f2.CompareTo(f1);
					}
					return e2.Fame.CompareTo(e1.Fame);
				});
			
			// Update turns -2 into 0 only at the end of a frame, so the rows are built on the
			// following frame.
			m_leaderboardIndex = -2; // Use this flag to simulate an async call using Update().
		}
	}

	void Update()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}

		// count the number of unread battles
		int nbOfNotReadBattles = 0;
		// A battle counts as unread when SeenByDefender is false; a null list counts as zero.
		if (StateManager.Instance.BattleResults.Entries != null)
		{
			foreach (var battle in StateManager.Instance.BattleResults.Entries)
			{
				if (!battle.SeenByDefender)
				{
					nbOfNotReadBattles++;
				}
			}
		}
		
		// display notification if necessary
		m_battleLogNotification.SetActive(nbOfNotReadBattles > 0);
		
		// Builds every remaining row in one frame, then resets the index to -1 so nothing is built
		// again until the next refresh.
		if (m_leaderboardIndex > -1 && m_leaderboard != null && m_leaderboard.Count > 0)
		{
			// The content is deactivated while rows are added and reactivated once they are all in
			// place.
			m_leaderboardContent.SetActive(false);
			while (true)
			{
				GameObject go = Utilities.InstantiateUIPrefab(m_prefabLeaderboardEntry, m_leaderboardContent.transform);
				if (go != null)
				{
					UILeaderboardEntry entry = go.GetComponent<UILeaderboardEntry>();
					entry.Idx.text = (m_leaderboardIndex + 1).ToString();
					entry.Name.text = m_leaderboard[m_leaderboardIndex].Name;
					entry.Fame.text = m_leaderboard[m_leaderboardIndex].Fame;
					entry.Level.text = m_leaderboard[m_leaderboardIndex].Level;
					entry.PlayerUID = m_leaderboard[m_leaderboardIndex].PlayerUID;
					
					if (string.IsNullOrEmpty(m_leaderboard[m_leaderboardIndex].Name))
					{
						entry.Name.text = "Freelancer";
					}
					else
					{
						entry.Name.text = m_leaderboard[m_leaderboardIndex].Name;
					}
					// The local player's own row is tinted green by matching the client's
					// PlayerUID.
					if (SingletonMonoPersistent<GameHTTPClient>.Instance.PlayerUID ==
						m_leaderboard[m_leaderboardIndex].PlayerUID)
					{
						entry.Name.color = SingletonMono<ColorManager>.Instance.UIGreen;
					}
					m_leaderboardIndex++;
					if (m_leaderboardIndex >= m_leaderboard.Count)
					{
						m_leaderboardIndex = -1;
						break;
					}
				}
			}
			m_leaderboardContent.SetActive(true);
			m_leaderboardLoading.SetActive(false);
		}
		// Hack to simulate an async call, so Update() gets a chance to instantiate GameObjects.
		if (m_leaderboardIndex == -2)
		{
			// This check comes after the build block, so the new index of 0 is acted on only in
			// the next Update.
			m_leaderboardIndex = 0;
		}
		
		// Process android back button.
		if (UIShowHide.CurrentLayout != "map" &&
			Input.GetKeyDown(KeyCode.Escape))
		{
			CloseClicked();
		}		
		
		// Display google play sign-in if needed.
		if (SingletonMono<AndroidGPHub>.Created && m_currentTab == CurrentTab.Leaderboard)
		{
			// The sign-in button follows AllowGPSignIn and the leaderboard button follows
			// IsConnected, both only on the leaderboard tab and only when AndroidGPHub exists.
			m_gpSignInButton.SetActive(SingletonMono<AndroidGPHub>.Instance.AllowGPSignIn());
			m_gpLeaderboardButton.SetActive(SingletonMono<AndroidGPHub>.Instance.IsConnected());
		}
		else
		{
			m_gpSignInButton.SetActive(false);
			m_gpLeaderboardButton.SetActive(false);
		}
	}

	protected void RefreshBattleResults()
	{
		// The list is rebuilt from scratch on every call.
		Utilities.DeleteAllChildObjects(m_battleLogContent.transform);
		
		// Below the PVP level, a message naming the required level replaces the list; with a null
		// entry list, a "nothing" message is shown. Both cases add "battleLogText" to the layers
		// but leave the showing to the caller's ShowHideChildren.
		if (StateManager.Instance.StateData.Level < ConfigData.Inst.Consts.MinLevelPVP)
		{
			m_layers.Add("battleLogText");
			m_battleLogText.text = LS.Format("tr.ui.battle_log.coming_soon_0", ConfigData.Inst.Consts.MinLevelPVP);
		}
		else if (StateManager.Instance.BattleResults.Entries != null)
		{
			for (int i = 0; i < StateManager.Instance.BattleResults.Entries.Count; i++)
			{
				GameObject go = Utilities.InstantiateUIPrefab(m_prefabBattleLogEntry, m_battleLogContent.transform);
				if (go != null)
				{
					UIBattleLogEntry entry = go.GetComponent<UIBattleLogEntry>();
					
					string name = StateManager.Instance.BattleResults.Entries[i].AttackerName;
					entry.Name.text = string.IsNullOrEmpty(name) ? "Freelancer" : name;
					entry.FameChange.text = StateManager.Instance.BattleResults.Entries[i].DefenderFameChange.ToString();
					entry.Level.text = StateManager.Instance.BattleResults.Entries[i].AttackerLevel.ToString();
					// The result reads as won only for the exact string "won"; any other value
					// shows as lost.
					entry.Result.text = StateManager.Instance.BattleResults.Entries[i].Result.Equals("won") ? LS.Get("tr.ui.battle_log_popup_won") : LS.Get("tr.ui.battle_log_popup_lost");
					entry.Revenge.text = StateManager.Instance.BattleResults.Entries[i].IsRevenge ? LS.Get("tr.ui.battle_log_popup_revenge") : string.Empty;
					
					// The "new" marker follows SeenByDefender, the same test the badge uses in
					// Update.
					entry.New.SetActive(!StateManager.Instance.BattleResults.Entries[i].SeenByDefender);
				}
			}
		}
		else
		{
			m_layers.Add("battleLogText");
			m_battleLogText.text = LS.Get("tr.ui.battle_log.nothing");
		}
	}
	
	#region UIShowHideChildrenLayerIfc
	GameObject UIShowHideChildrenLayerIfc.gameObject { get { return this.gameObject; } }
	#endregion
		   
	/// <summary>
	/// Opens the Google Play leaderboard; Update shows this button only while connected.
	/// </summary>
	public void LeaderboardClicked()
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		SingletonMono<AndroidGPHub>.Instance.ShowLeaderboard();
	}
	
	public void GPSignInClicked()
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		SingletonMono<AndroidGPHub>.Instance.GPSignIn(true);
	}
}
