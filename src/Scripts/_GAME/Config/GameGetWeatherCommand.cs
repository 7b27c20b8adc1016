/*
 * Fetches the current weather and turns it into a StateWeather that replaces StateManager.Weather.
 * It then raises the weather UI event.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameGetWeatherCommand : GameCommand
{
    GameGetWeatherCommand() {}
    
    public static bool DoIt()
    {
        GameGetWeatherCommand cmd = new GameGetWeatherCommand();

        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = @"""cmd"": ""getWeather""";
        return true;
    }
    
    public override bool OnResponse(JSONObject jobj)
    {
        if (jobj.ContainsKey("cmdResponse"))
        {
            if (jobj.GetString("cmdResponse") != "getWeather")
            {
                return false;
            }
            if (false == jobj.ContainsKey("weather"))
            {
                return false;
            }
            JSONValue json = jobj.GetValue("weather");

            // ReadObject builds a new StateWeather from the weather value. A reply with no
            // cmdResponse returns true with nothing changed. A mismatched reply, or one without
            // weather, returns false.
            System.Object obj = null;
            SimpleObjectStream.ReadObject(ref obj, typeof(StateWeather), json);
            StateManager.Instance.Weather = (StateWeather)obj;
            UIMapEvents.NotifyUpdateWeather();
            
        }
        return true;
    }
}
