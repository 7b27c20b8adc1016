/// <summary>
/// Holds the settings for one combat battle. Init copies the map ID and AI strategy from the map
/// config, uses AI level 50 when there is no POI or its AILevel does not parse, and sets a fixed
/// random seed.
/// </summary>
public class CombatMapSetup
{
	public string m_mapID;

	public StateGarage m_stateEnemyGarage;

	public AIStrategy m_aiStrategy;

	public int m_aiLevel;

	public int m_aiRandomSeed;

	public string m_battleID;

	public string m_battleName;

	public StatePOI m_statePOI;

	public BattleType m_battleType;

	/// <summary>
	/// Fog of war is on only for Ambush battles.
	/// </summary>
	public bool FOW
	{
		get
		{
			return m_battleType == BattleType.Ambush;
		}
	}

	public void Init(ConfigCombatMap cm, StateGarage stateEnemyGarage, string battleID, string battleName, StatePOI statePOI, BattleType battleType)
	{
		m_mapID = cm.ID;
		m_stateEnemyGarage = stateEnemyGarage;
		m_aiStrategy = cm.Strategy;
		if (statePOI == null || !int.TryParse(statePOI.AILevel, out m_aiLevel))
		{
			m_aiLevel = 50;
		}
		m_aiRandomSeed = 48879;
		m_battleID = battleID;
		m_battleName = battleName;
		m_statePOI = statePOI;
		m_battleType = battleType;
	}
}
