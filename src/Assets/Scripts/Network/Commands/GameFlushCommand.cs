/*
 * Queues a flush command whose request carries only the command name. It changes no local state
 * and ignores the reply, so its whole effect is on the server.
 */
using UnityEngine;

public class GameFlushCommand : GameCommand
{
	private GameFlushCommand()
	{
	}

	static public bool DoIt()
	{
		GameFlushCommand cmd = new GameFlushCommand();

		if (!cmd.Verify()) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		return true;
	}

	override public bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"flush\"";

		if (!Verify()) { return false; }

		return true;
	}

	override public bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}

	private bool Verify()
	{
		return true;
	}

}
