/// <summary>
/// Queues a debug request for the server to summon resources in a given amount; nothing is applied
/// locally and any reply is accepted.
/// </summary>
public class GameHackSummonResources : GameCommand
{
	private int m_amount;

	private GameHackSummonResources(int amount)
	{
		m_amount = amount;
	}
	
	public static bool DoIt(int amount)
	{
		GameHackSummonResources cmd = new GameHackSummonResources(amount);

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackSummonResources\"," +
				"\"amount\": " + m_amount;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
