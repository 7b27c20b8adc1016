/*
 * Read-only achievement record: every field is exposed through a getter only, with separate IDs
 * for the Apple and Google platforms.
 */
using System;

[Serializable]
public class ConfigAchievement : ConfigIfc {
	#region members
	string						m_ID;
	string						m_achievementRequired;
	string						m_counter;
	/// <summary>
	/// Amount and reward start at -1, so -1 marks a value that was never assigned.
	/// </summary>
	int							m_amount = -1;
	int							m_reward = -1;
	string						m_appleID;
	string						m_googleID;
	#endregion
	#region properties
	public string ID {
		get { return m_ID; }
	}
	public string AchievementRequired {
		get { return m_achievementRequired; }
	}
	public string Counter {
		get { return m_counter; }
	}
	public int Amount {
		get { return m_amount; }
	}
	public int Reward {
		get { return m_reward; }
	}
	public string AppleID {
		get { return m_appleID; }
	}
	public string GoogleID {
		get { return m_googleID; }
	}
	#endregion
}
