/*
 * Fetches the street map and passes the streetMap object to ConfigManager.LoadMapJson. The
 * handling is timed with the GetStreetMap analytics profile.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameGetStreetMapCommand : GameCommand
{
    GameGetStreetMapCommand() { }

    public static bool DoIt()
    {
        GameGetStreetMapCommand cmd = new GameGetStreetMapCommand();
        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = @"""cmd"": ""getStreetMap""";
        return true;
    }


    public override bool OnResponse(JSONObject jobj)
    {
        AnalyticsHub.LogBeginProfile(AnalyticsHub.ProfileEnum.GetStreetMap);
        if (jobj.ContainsKey("cmdResponse"))
        {
            // A reply for another command, or one without streetMap, returns false before
            // LogEndProfile. A reply with no cmdResponse skips the loading but still ends the
            // profile and returns true.
            if (jobj.GetString("cmdResponse") != "getStreetMap")
            {
                return false;
            }
            if (false == jobj.ContainsKey("streetMap"))
            {
                return false;
            }
            JSONObject mapJson = jobj.GetObject("streetMap");
            ConfigManager.Instance.LoadMapJson(mapJson);
        }

        AnalyticsHub.LogEndProfile(AnalyticsHub.ProfileEnum.GetStreetMap);
        return true;
    }
}
