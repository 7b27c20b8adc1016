/*
 * Read-only zone record with a minimum level, clearable nodes and revenge and PvP limits.
 */
using System;

[Serializable]
public class ConfigZone : ConfigIfc {
	#region members
	string						m_iD;
	int							m_minimumLevel;
	/// <summary>
	/// Starts as an empty string rather than null.
	/// </summary>
	string						m_clearNodes = string.Empty;
	int							m_maxRevenge;
	int							m_maxPvP;
	#endregion
	#region properties
	public string ID {
		get { return m_iD; }
	}
	public int MinimumLevel {
		get { return m_minimumLevel; }
	}
	public string ClearNodes {
		get { return m_clearNodes; }
	}
	public int MaxRevenge {
		get { return m_maxRevenge; }
	}
	public int MaxPvP {
		get { return m_maxPvP; }
	}
	#endregion
}
