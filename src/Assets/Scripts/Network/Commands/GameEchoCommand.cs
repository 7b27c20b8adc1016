/*
 * Round-trips a text string through the server. OnRequest sends it in the text member, and
 * OnResponse writes any body string from the reply to the Unity log. No game state changes.
 */
using UnityEngine;
using Boomlagoon.JSON;


public class GameEchoCommand : GameCommand
{
	private string	m_text = string.Empty;

	private GameEchoCommand(string text)
	{
        m_text = text;
	}

	static public bool DoIt(string text)
	{
		GameEchoCommand cmd = new GameEchoCommand(text);
        
		if (!GameCommandQueue.Instance.Enqueue( cmd)) { return false; }

		return true;
	}

	override public bool OnRequest(int seqId)
	{
		m_seq = seqId;

		m_cmdString = "\"cmd\": \"echo\"" +
			",\"text\": \"" + m_text + "\"";

		return true;
	}
	override public bool OnResponse(JSONObject jobj)
	{
		if( jobj.ContainsKey( "body") )
		{
			string bodyText = jobj.GetString( "body");
			Debug.Log( bodyText);
		}

		return true;
	}

}
