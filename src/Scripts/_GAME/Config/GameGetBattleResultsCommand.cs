/*
 * Fetches recent battle results, asking for ten entries. It replaces the stored BattleResults list
 * and then raises the UI update event. DoIt enqueues the command, OnRequest writes the request
 * fields, and OnResponse rebuilds the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class GameGetBattleResultsCommand : GameCommand
{
    GameGetBattleResultsCommand() {}

    public static bool DoIt()
    {
        GameGetBattleResultsCommand cmd = new GameGetBattleResultsCommand();
        if (!Verify())
            return false;

        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = @"""cmd"": ""getBattleResults"",""count"": 10";

        if (!Verify()) return false;
        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        if (jobj.ContainsKey("cmdResponse"))
        {
            if (jobj.GetString("cmdResponse") == "getBattleResults")
            {
                // start and count only need to be present and are never read. The list comes only
                // from entries: ReadList turns it into a new List<StateBattleResultsEntry>, which
                // replaces the old list as a whole.
                if (jobj.ContainsKey("start") && jobj.ContainsKey("count") && jobj.ContainsKey("entries"))
                {
                    System.Object obj = null;
                    SimpleObjectStream.ReadList(ref obj, typeof(List<StateBattleResultsEntry>), jobj.GetArray("entries"));
                    StateManager.Instance.BattleResults.Entries = (List<StateBattleResultsEntry>)obj;
	                UIMapEvents.NotifyUpdateBattleResults();
                }
                else
                {
                    DebugUtils.Assert(false, "getBattleResults response doesn't parse");
                    return false;
                }
            }
        }
        // A reply with no cmdResponse, or one answering another command, returns true and leaves
        // the stored results alone.
        return true;
    }


    public static bool Verify()
    {
        return true;
    }
}
