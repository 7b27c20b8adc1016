/*
 * Claims the reward for watching an ad. DoIt queues a blocking command and logs analytics. No
 * reward is predicted locally, and OnResponse only refreshes the inventory UI.
 */
using UnityEngine;

public class GameClaimRewardForWatchingAd : GameCommand {
	MissionType m_dailyType;

	private GameClaimRewardForWatchingAd(MissionType dailyType) {
		m_dailyType = dailyType;
	}

	public override bool IsBlocking { get { return true; } }

	static public bool DoIt(MissionType dailyType) {
		GameClaimRewardForWatchingAd cmd = new GameClaimRewardForWatchingAd(dailyType);

		if (!cmd.Verify()) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		AnalyticsHub.LogWatchAd(dailyType);

		return true;
	}

	override public bool OnRequest(int seqId) {
		m_seq = seqId;
		// MissionType.dailyTrade is sent as dailyTrade; every other value is sent as dailyFight.
		m_cmdString = "\"cmd\": \"claimRewardForWatchingAd\"" +
					  ",\"rewardType\": " + (m_dailyType == MissionType.dailyTrade ? "\"dailyTrade\"" : "\"dailyFight\"");

		return true;
	}

	override public bool OnResponse(Boomlagoon.JSON.JSONObject jobj) {
		UIMapEvents.NotifyUpdateInventory();
		return true;
	}

	bool Verify() {
		return true;
	}
}
