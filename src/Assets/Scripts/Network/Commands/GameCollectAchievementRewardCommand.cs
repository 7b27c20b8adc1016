/*
 * Claims an achievement reward. DoIt queues the request and at once adds the achievement to the
 * collected list in local state, without waiting for the server. OnRequest sends the achievement
 * ID. When the matching reply arrives, OnResponse reports the achievement to the device's social
 * platform at full progress.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCollectAchievementRewardCommand : GameCommand
{
	private string	m_uid;

	private GameCollectAchievementRewardCommand( string uid )
	{
		m_uid = uid;
	}

	static public bool DoIt( string uid )
	{
		GameCollectAchievementRewardCommand cmd = new GameCollectAchievementRewardCommand( uid );
        
		// Enqueue refuses new commands while a state-requiring command is queued; in that case
		// nothing is recorded locally.
		if (!GameCommandQueue.Instance.Enqueue( cmd)) { return false; }

		StateData.Inst.CollectedAchievements.Add( uid);

		return true;
	}

	override public bool OnRequest( int seqId)
	{
		m_seq = seqId;
		m_cmdString =
			"\"cmd\": \"collectAchievementReward\"" +
			",\"achievementId\": \"" + m_uid + "\"";

		return true;
	}

	override public bool OnResponse( Boomlagoon.JSON.JSONObject jobj)
	{
        // report to the platform
        ConfigAchievement configAchievement = ConfigData.Inst.GetAchievement(m_uid);
        // iPhone builds use the AppleID field and every other platform uses GoogleID; an empty ID
        // skips reporting.
        string platformId = (Application.platform == RuntimePlatform.IPhonePlayer) ? configAchievement.AppleID : configAchievement.GoogleID;
        if (!string.IsNullOrEmpty(platformId))
        {
            UnityEngine.Social.ReportProgress(platformId, 100.0, (bool result) =>
            {
                if (result)
                {
                    Debug.Log("Reported achievement " + m_uid);
                }
                else
                {
                    Debug.LogError("Failed to report achievement " + m_uid, null);
                }
            });
        }

		return true;
	}
}
