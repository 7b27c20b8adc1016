/// <summary>
/// Queues a debug request that sets a server-side command delay in milliseconds; the int is stored
/// as a float and sent as the delay field.
/// </summary>
public class GameHackSetCommandDelay : GameCommand
{
	private float m_msec;

	private GameHackSetCommandDelay(int msec)
	{
		m_msec = msec;
	}
	
	public static bool DoIt(int msec)
	{
		GameHackSetCommandDelay cmd = new GameHackSetCommandDelay(msec);

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackSetCommandDelay\"," +
				"\"delay\": " + m_msec;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
