/*
 * Fetches up to twenty messages and excludes ones already seen. The result replaces StateManager's
 * Messages entries. Unlike the battle results and leaderboard commands, it raises no UI event
 * after updating.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class GameGetMessagesCommand : GameCommand
{
    GameGetMessagesCommand() {}

    public static bool DoIt()
    {
        GameGetMessagesCommand cmd = new GameGetMessagesCommand();
        if (!Verify())
            return false;

        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        // count is fixed at 20, and includeSeen is false, so seen messages are filtered out.
        m_cmdString = @"""cmd"": ""getMessages"", ""count"": " + 20 + @", ""includeSeen"": false";

        if (!Verify()) return false;
        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        if (jobj.ContainsKey("cmdResponse"))
        {
            if (jobj.GetString("cmdResponse") == "getMessages")
            {
                // ReadList turns the messages array into a new List<StateMessage>, which replaces
                // the old list. A getMessages reply without messages returns false.
                if (jobj.ContainsKey("messages"))
                {
                    System.Object obj = null;
                    SimpleObjectStream.ReadList(ref obj, typeof(List<StateMessage>), jobj.GetArray("messages"));
                    StateManager.Instance.Messages.Entries = (List<StateMessage>)obj;
                }
                else
                {
                    DebugUtils.Assert(false, "getMessages response doesn't parse");
                    return false;
                }
            }
        }
        return true;
    }


    public static bool Verify()
    {
        return true;
    }
}
