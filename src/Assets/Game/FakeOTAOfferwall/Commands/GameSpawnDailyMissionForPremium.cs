/*
 * Queues a blocking request for the server to spawn a daily mission paid with premium currency,
 * and logs it to analytics once it is enqueued. Verify always passes and OnResponse changes no
 * local state, so the only effect on the client is the request and the log entry.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class GameSpawnDailyMissionForPremium : GameCommand
{
    private MissionType m_dailyType;
    
    private GameSpawnDailyMissionForPremium(MissionType dailyType)
    {
        m_dailyType = dailyType;
    }
    
    public override bool IsBlocking
    {
        get { return true; }
    }

    public static bool DoIt(MissionType dailyType)
    {
        GameSpawnDailyMissionForPremium command = new GameSpawnDailyMissionForPremium(dailyType);

        if (!command.Verify())
        {
            return false;
        }
        
        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }

        // Logging comes after a successful enqueue, so commands the queue refuses are not counted.
        AnalyticsHub.LogDailyMissionForPremium(dailyType);

        return true;
    }
    
    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        // Any MissionType other than dailyTrade is sent as "dailyFight".
        m_cmdString = "\"cmd\": \"spawnDailyMissionForPremium\"" +
            ",\"dailyType\": " + (m_dailyType == MissionType.dailyTrade ? "\"dailyTrade\"" : "\"dailyFight\"");

        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        return true;
    }
    
    private bool Verify()
    {
        return true;
    }
}
