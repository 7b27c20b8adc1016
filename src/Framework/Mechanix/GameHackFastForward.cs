/// <summary>
/// Queues a debug request asking the server to fast-forward by a number of seconds; local state is
/// left alone and every reply counts as success.
/// </summary>
public class GameHackFastForward : GameCommand
{
	private float m_seconds;

	private GameHackFastForward(int seconds)
	{
		m_seconds = seconds;
	}
	
	public static bool DoIt(int seconds)
	{
		GameHackFastForward cmd = new GameHackFastForward(seconds);

		// False only when the queue refuses the command; nothing else can fail here.
		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackFastForward\"," +
				"\"seconds\": " + m_seconds;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
