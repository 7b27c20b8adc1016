/// <summary>
/// Queues a blocking debug request that asks the server to force an ambush; it builds a fixed
/// command fragment with no arguments and accepts any reply.
/// </summary>
public class GameHackForceAmbush : GameCommand
{
	public override bool IsBlocking { get { return true; } }

	private GameHackForceAmbush()
	{
	}
	
	public static bool DoIt()
	{
		GameHackForceAmbush cmd = new GameHackForceAmbush();

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackForceAmbush\"";

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
