using System;

[Serializable]
public class StateMission
{
	// variables
	private string m_uid;
	private string m_missionId;
	private int m_currentTask;
	private bool m_isCompleted;

	// properties
	public string UID				{ get { return m_uid; } }
	public string MissionID			{ get { return m_missionId; } }
	public int CurrentTask			{ get { return m_currentTask; } set { m_currentTask = value; } }
	public bool IsCompleted			{ get { return m_isCompleted; } set { m_isCompleted = value; } }
	public MissionType MissionType	{ get { return ConfigData.Inst.GetMission(m_missionId).MissionType; } }

	// methods
	public ConfigTask CurrentConfigTask()
	{
		ConfigMission configMission = ConfigData.Inst.GetMission(m_missionId);
		return m_isCompleted || configMission == null ? null : configMission.GetTask(m_currentTask);
	}
}
