/*
 * Read-only record pairing an action with its fuel cost; ID returns the action ID, so both
 * properties give the same key.
 */
using System;

[Serializable]
public class ConfigActionCost : ConfigIfc {
	#region members
	string						m_actionID;
	int							m_fuelCost = -1;
	#endregion
	#region properties
	public string ActionID {
		get { return m_actionID; }
	}
	public string ID {
		get { return ActionID; }
	}
	public int FuelCost {
		get { return m_fuelCost; }
	}
	#endregion
}
