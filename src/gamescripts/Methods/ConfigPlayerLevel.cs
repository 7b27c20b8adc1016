/*
 * Read-only player level record holding XP, a driver limit and treasure lootbox IDs; numeric
 * fields start at -1, and unlike the other config records it does not implement ConfigIfc.
 */
using System;

[Serializable]
public class ConfigPlayerLevel {
	#region members
	string						m_treasureLootboxIDs;
	int							m_level = -1;
	int							m_xp = -1;
	int							m_maxDrivers = -1;
	#endregion
	#region contructors
	public ConfigPlayerLevel() {

	}
	#endregion
	#region properties
	public int Level {
		get { return m_level; }
	}
	public int XP {
		get { return m_xp; }
	}
	public int MaxDrivers {
		get { return m_maxDrivers; }
	}
	public string TreasureLootboxIDs {
		get { return m_treasureLootboxIDs; }
	}
	#endregion
}
