/// <summary>
/// Queues a blocking debug request asking the server to force a treasure; the fragment carries only
/// the command name and any reply is accepted.
/// </summary>
public class GameHackForceTreasure : GameCommand
{
	public override bool IsBlocking { get { return true; } }

	private GameHackForceTreasure()
	{
	}
	
	public static bool DoIt()
	{
		GameHackForceTreasure cmd = new GameHackForceTreasure();

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackForceTreasure\"";

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
