/*
 * Queues a player rename and passes the server's reply to the map UI. DoIt only enqueues;
 * OnRequest writes the escaped name into the command fragment, and OnResponse reports the first
 * entry of "suggestions", or null when that key is absent or the array is empty.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class GameSetNameCommand : GameCommand
{
    private string m_name = string.Empty;

    private GameSetNameCommand(string name)
    {
        m_name = name;
    }

    public static bool DoIt(string name)
    {
        GameSetNameCommand command = new GameSetNameCommand(name);

        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }
        return true;
    }

    public override bool OnRequest(int seqId)
    {
        // Backslashes are doubled before quotes are escaped, because the other order would also
        // double the backslash added in front of each quote.
        string escapedName = (m_name ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");

        m_seq = seqId;
        m_cmdString = "\"cmd\": \"setName\"" +
            ",\"name\": \"" + escapedName + "\"";

        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        if (jobj.ContainsKey("suggestions"))
        {
            JSONArray suggestions = jobj.GetArray("suggestions");
            UIMapEvents.NotifyPlayerNameChange(suggestions.Length > 0 ? suggestions[0].Str : null);
        }
        else
        {
            UIMapEvents.NotifyPlayerNameChange(null);
        }
        return true;
    }
}
