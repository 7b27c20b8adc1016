using System;

// entries of the server's getMessages, getLeaderboard, getBattleResults and getAssetBundles
[Serializable]
public class StateMessage
{
	private string m_uid;
	private string m_type;
	private string m_data;

	public string UID	{ get { return m_uid; } }
	public string Type	{ get { return m_type; } }
	public string Data	{ get { return m_data; } }
}

[Serializable]
public class StateLeaderboardEntry
{
	private string m_playerUid;
	private string m_name;
	private string m_level;
	private string m_fame;

	public string PlayerUID	{ get { return m_playerUid; } }
	public string Name		{ get { return m_name; } }
	public string Level		{ get { return m_level; } }
	public string Fame		{ get { return m_fame; } }
}

[Serializable]
public class StateBattleResultsEntry
{
	private string m_uid;
	private string m_attackerName;
	private int m_attackerLevel;
	private string m_result;
	private int m_defenderFameChange;
	private bool m_isRevenge;
	private bool m_seenByDefender;

	public string UID				{ get { return m_uid; } }
	public string AttackerName		{ get { return m_attackerName; } }
	public int AttackerLevel		{ get { return m_attackerLevel; } }
	public string Result			{ get { return m_result; } }
	public int DefenderFameChange	{ get { return m_defenderFameChange; } }
	public bool IsRevenge			{ get { return m_isRevenge; } }
	public bool SeenByDefender		{ get { return m_seenByDefender; } }
}

[Serializable]
public class StateAssetBundle
{
	private string m_name;
	private string m_url;
	private int m_assetVersion;

	public string Name		{ get { return m_name; } }
	public string URL		{ get { return m_url; } }
	public int AssetVersion	{ get { return m_assetVersion; } }
}
