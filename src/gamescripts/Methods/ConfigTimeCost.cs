/*
 * Pairing of a time with a cost.
 */
using System;

[Serializable]
public class ConfigTimeCost : ConfigIfc {
	#region members
	int							m_time = -1;
	int							m_cost = -1;
	#endregion
	#region contructors
	public ConfigTimeCost() {
		// blank
	}
	#endregion
	#region properties
	public int Time {
		get { return m_time; }
	}
	public string ID {
		// Joining with an empty string turns the number into text: 300 gives "300" and the unset
		// default gives "-1".
		get { return string.Empty + m_time; }
	}
	public int Cost {
		get { return m_cost; }
	}
	#endregion
}
