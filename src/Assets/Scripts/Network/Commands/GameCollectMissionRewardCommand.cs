/*
 * Collects a finished mission's reward. DoIt queues the command and then predicts the result
 * locally: it grants the items from the mission's loot box, removes the mission and logs
 * analytics, all before the server replies. The command is blocking, so HasBlockingCommand reports
 * it until its reply is handled. OnRequest sends only the mission UID.
 */
using UnityEngine;

public class GameCollectMissionRewardCommand : GameCommand
{
	private string	m_uid;

	private GameCollectMissionRewardCommand(string uid)
	{
		m_uid = uid;
	}

	public override bool IsBlocking { get { return true; } }

	static public bool DoIt(string uid)
	{
		GameCollectMissionRewardCommand cmd = new GameCollectMissionRewardCommand(uid);

		if (!Verify(uid)) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		bool success = false;

		// The prediction runs only after a successful enqueue. If any lookup below fails, the
		// request still goes to the server, but DoIt returns false.
		StateMission stateMission = StateData.Inst.Missions.Find(m => m.UID == uid);

		DebugUtils.DevAssert(stateMission != null, "mission is null");

		if (stateMission != null)
		{
			ConfigMission configMission = ConfigData.Inst.GetMission(stateMission.MissionID);

			DebugUtils.DevAssert(configMission != null, "configMission is null");

			if (configMission != null)
			{
				ConfigLootBox configLootBox = ConfigData.Inst.GetLootBox(configMission.Rewards);

				DebugUtils.DevAssert(configLootBox != null, "configLootBox is null");

				if (configLootBox != null)
				{
					// A loot box has up to three item slots; a slot with an empty item ID is
					// skipped.
					if (!string.IsNullOrEmpty(configLootBox.ItemID_1)) { StateData.Inst.AddItem(configLootBox.ItemID_1, configLootBox.ItemAmount_1); }
					if (!string.IsNullOrEmpty(configLootBox.ItemID_2)) { StateData.Inst.AddItem(configLootBox.ItemID_2, configLootBox.ItemAmount_2); }
					if (!string.IsNullOrEmpty(configLootBox.ItemID_3)) { StateData.Inst.AddItem(configLootBox.ItemID_3, configLootBox.ItemAmount_3); }
					StateData.Inst.RemoveCompletedMission(uid);
					success = true;

					AnalyticsHub.LogCollectMission(configMission.ID, configLootBox.ID);
				}
			}
		}

        UIMapEvents.NotifyUpdateInventory();

		return success;
	}

	override public bool OnRequest(int seqId)
	{
		m_seq = seqId;

		if (!Verify(m_uid)) { return false; }

		m_cmdString = 
			"\"cmd\": \"collectMissionReward\"" +
			",\"missionUid\": \"" + m_uid + "\"";

		return true;
	}

	override public bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}

	public static bool Verify(string ID)
	{
		return true;
	}
}
