/*
 * Fetches the leaderboard sorted by fame, replaces StateManager's Leaderboard entries with the
 * result, and raises the UI update event. DoIt enqueues the command, OnRequest writes the request
 * fields, and OnResponse rebuilds the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class GameGetLeaderboardCommand : GameCommand
{
    GameGetLeaderboardCommand() {}

    public static bool DoIt()
    {
        GameGetLeaderboardCommand cmd = new GameGetLeaderboardCommand();
        if (!Verify())
            return false;

        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = @"""cmd"": ""getLeaderboard"",""sortBy"": ""fame""";

        if (!Verify()) return false;
        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        if (jobj.ContainsKey("cmdResponse"))
        {
            if (jobj.GetString("cmdResponse") == "getLeaderboard")
            {
                // start and count only need to be present. ReadList builds a new
                // List<StateLeaderboardEntry> from entries alone, and that list replaces the old
                // one as a whole.
                if (jobj.ContainsKey("start") && jobj.ContainsKey("count") && jobj.ContainsKey("entries"))
                {
                    System.Object obj = null;
                    SimpleObjectStream.ReadList(ref obj, typeof(List<StateLeaderboardEntry>), jobj.GetArray("entries"));
                    StateManager.Instance.Leaderboard.Entries = (List<StateLeaderboardEntry>)obj;
	                UIMapEvents.NotifyUpdateLeaderboard();
                }
                else
                {
                    DebugUtils.Assert(false, "getLeaderboard response doesn't parse");
                    return false;
                }
            }
        }
        // A reply with no cmdResponse, or one for another command, returns true and leaves the
        // leaderboard unchanged.
        return true;
    }


    public static bool Verify()
    {
        return true;
    }
}
