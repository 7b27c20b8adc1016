/*
 * Sends a bail-battle request to the server. DoIt first checks that an enemy point of interest
 * exists at the node. It then queues this blocking command, stops the map convoy and logs the
 * bail. The queue later calls OnRequest to build the payload and OnResponse to refresh the
 * inventory.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameBailBattleCommand : GameCommand {

	string m_nodeId;
	string m_uid;
	private GameBailBattleCommand(string uid, string nodeId) {
		m_uid = uid;
		m_nodeId = nodeId;
	}
	
	public override bool IsBlocking
	{
		get { return true; }
	}
	
	public static bool DoIt(string battleUID, string nodeId) {
		GameBailBattleCommand cmd = new GameBailBattleCommand(battleUID, nodeId);
		if (cmd.Verify() == false) {
			return false;
		}
		
		if (GameCommandQueue.Instance.Enqueue(cmd) == false) {
			return false;
		}
		bool ok = false;
		SingletonMono<MapConvoy>.Instance.StopMove();
		
		StatePOI statePOI = StatePointsOfInterest.Inst.FindFirstEnemy (nodeId);
		DebugUtils.DevAssert (statePOI != null, "statePOI null");
		
		if (statePOI != null) {
			AnalyticsHub.LogBailBattle (nodeId, statePOI.BattleID, 0);
			ok = true;
		}
		return ok;
	}

	public override bool OnRequest(int seqId) {
		m_seq = seqId;
        // Only the battle UID is sent; the node ID is used just for local checks and analytics.
        m_cmdString = "\"cmd\": \"bailBattle\",\"battleUid\": \"" + m_uid + "\"";
		return true;
		
	}
	
	public override bool OnResponse(JSONObject jsonObj) {

		UIMapEvents.NotifyUpdateInventory();

		return true;
	}
	private bool Verify()
	{
		if (StatePointsOfInterest.Inst.FindFirstEnemy (m_nodeId) == null) {
			return false;
		}

		return true;
	}

}
