/*
 * Advances a mission by one task. DoIt queues the command and then applies the same change locally
 * through PredictCompleteMissionTask, which is public and sends nothing on its own. OnRequest
 * sends only the mission UID.
 */
using UnityEngine;
using UnityEngine.UI;
using Boomlagoon.JSON;


public class GameCompleteMissionTaskCommand : GameCommand
{
	private string	m_uid;

	private GameCompleteMissionTaskCommand(string uid)
	{
		m_uid = uid;
	}

	static public bool DoIt(string uid)
	{
		GameCompleteMissionTaskCommand cmd = new GameCompleteMissionTaskCommand(uid);

		if (!Verify(uid)) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		return PredictCompleteMissionTask( uid);
	}

	static public bool PredictCompleteMissionTask( string uid)
	{
		
		// predict some results.
		StateMission stateMission = StateData.Inst.Missions.Find(m => m.UID == uid);
		DebugUtils.DevAssert( stateMission != null, "stateMission null");
		
		if (stateMission != null)
		{
			// The counter moves before the config lookup, so it advances even when the mission
			// config is missing.
			stateMission.CurrentTask += 1;
			
			ConfigMission configMission = ConfigData.Inst.GetMission(stateMission.MissionID);
			DebugUtils.DevAssert( configMission != null, "configMission null");

			if (configMission != null)
			{
				// Example: a mission with 3 tasks and CurrentTask 2 becomes 3 and is marked
				// completed, because 3 <= 3.
				stateMission.IsCompleted = configMission.GetNumTasks() <= stateMission.CurrentTask;

				string loot = null;
				if (stateMission.IsCompleted)
				{
					loot = configMission.Rewards;
				}

				return true;
			}
		}

		return false;
	}

	override public bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString =
			"\"cmd\": \"completeMissionTask\"" +
			",\"missionUid\": \"" + m_uid + "\"" ;

		if (!Verify(m_uid)) { return false; }

		return true;
	}

	override public bool OnResponse(JSONObject jobj)
	{
		return true;
	}

	public static bool Verify(string uid)
	{
		return true;
	}
}
